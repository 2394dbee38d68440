namespace Bramenex.Client.Platform;

/// <summary>The user's own software, as that, not one of our surfaces: open
/// a file or its folder the way the OS would.</summary>
public interface IShell
{
    /// <summary>The OS opens it the way a double-click would.</summary>
    void Open(string path);

    /// <summary>Its folder is opened and the file selected.</summary>
    void ShowInExplorer(string path);

    /// <summary>The OS settings page at <paramref name="uri"/>.</summary>
    void OpenSettings(string uri);
}
