namespace Bramenex.Client.Platform;

/// <summary>
/// Open at Login, through the logon Run key on Windows. The shortcut path, current
/// user only (the per-user MSIX or setup.exe), is not reachable from a packaged
/// build, so this is the Windows half of the same setting.
/// </summary>
public interface IStartAtLogin
{
    bool Available { get; }
    bool Enabled { get; }
    /// <summary>
    /// Answers with a bool, so read it rather than assume Enabled now matches the request.
    /// </summary>
    bool SetEnabled(bool enabled);
}
