namespace Bramenex.Client.Platform;

/// <summary>The default browser.</summary>
public interface IBrowser
{
    /// <summary>
    /// Returns whether the browser opened, so a failure can be shown.
    /// </summary>
    bool Open(Uri url);
}
