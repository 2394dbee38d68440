namespace Bramenex.Client.State;

/// <summary>
/// UI-thread access for work that runs off it. A background observer can complete on a
/// thread other than the UI one, this is how it reads window state or raises app events
/// there safely.
/// </summary>
public interface IUiDispatcher
{
    /// <summary>True if the caller is already on the UI thread.</summary>
    bool CheckAccess();

    /// <summary>Fire-and-forget, a no-op if the app is gone.</summary>
    void Post(Action action);

    /// <summary>Waits for the UI thread to run the action.</summary>
    Task InvokeAsync(Action action);
}
