namespace Bramenex.Client.Settings;

/// <summary>What state a connected app is in, for the colored dot.</summary>
public enum ConnectorKind
{
    /// <summary>
    /// Blocked is value 0, so a ConnectorKind that nothing sets reads as Blocked.
    /// </summary>
    Blocked,
    Waiting,
    Expired,
    SignInNeeded,
    SignInFailed,
    Error,
    Connected,
}
