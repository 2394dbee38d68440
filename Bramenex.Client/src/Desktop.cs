namespace Bramenex.Client;

/// <summary>The desktop platform the client runs on.</summary>
public enum Desktop
{
    /// <summary>
    /// Windows is the first member, so a default Desktop value is Windows.
    /// </summary>
    Windows,
    Linux
}
