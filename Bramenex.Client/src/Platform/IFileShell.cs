namespace Bramenex.Client.Platform;

/// <summary>The user's own software, as opposed to ours: the OS opens files, so a
/// document falls to whatever it sends that kind of file to.</summary>
public interface IFileShell
{
    /// <summary>The name shown for the registered handler; null where nothing is.</summary>
    string? AppName(string path);

    /// <summary>Open the way a double-click would. False when the OS could not.</summary>
    bool Open(string path);

    /// <summary>
    /// Unlike Open, this returns no bool, so a failure never reaches the caller.
    /// </summary>
    void ShowInFolder(string path);
}
