namespace Bramenex.Client.Platform;

/// <summary>
/// Start at login where the platform offers no way to set it up: the setting
/// is not offered, and turning it on never succeeds.
/// </summary>
public sealed class NoStartAtLogin : IStartAtLogin
{
    public bool Available => false;
    public bool Enabled => false;
    /// <summary>
    /// Reports failure for every request, including turning it off.
    /// </summary>
    public bool SetEnabled(bool enabled) => false;
}
