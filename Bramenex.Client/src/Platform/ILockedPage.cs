namespace Bramenex.Client.Platform;

/// <summary>A small web view the host lays inside its own window.</summary>
public interface ILockedPage : IDisposable
{
    nint Handle { get; }
    void Resize(int width, int height);
    void Show(string html);
    /// <summary>
    /// Show returns nothing, so this event is how a failure reaches the host.
    /// </summary>
    event Action Failed;
}
