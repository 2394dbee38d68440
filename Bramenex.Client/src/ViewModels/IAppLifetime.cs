namespace Bramenex.Client.ViewModels;

/// <summary>
/// Closing the app from inside the view tree, without the view tree holding a
/// reference to the running WinUI <c>Application</c>. The app's <c>OnExit</c> is what
/// does the actual teardown, so a caller that needs to gate on something first, like
/// keeping the app open to finish installing a pending update, can simply not call
/// this rather than having to unwind an <c>async void</c> button handler.
/// </summary>
public interface IAppLifetime
{
    /// <summary>
    /// Teardown belongs to OnExit once this is called, so gate before calling, not after.
    /// </summary>
    void Quit();
}
