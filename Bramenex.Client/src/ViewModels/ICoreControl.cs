namespace Bramenex.Client.ViewModels;

/// <summary>
/// The "Bramenex couldn't start" screen's one action, re-establish now rather than waiting out
/// the retry delay, reachable from anywhere in the tree without this project taking a reference
/// to the running host (<c>CoreSupervisor</c> lives in the app project, <c>MainViewModel</c>
/// here, and the host's hub interface is supervisor-only on purpose, it never hands one out).
/// </summary>
public interface ICoreControl
{
    /// <summary>
    /// Being void, it says nothing about whether re-establishing the engine worked.
    /// </summary>
    void RetryNow();
}
