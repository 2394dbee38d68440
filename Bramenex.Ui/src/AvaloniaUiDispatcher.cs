using Avalonia.Threading;
using Bramenex.Client.State;

namespace Bramenex.Ui;

/// <summary>The UI edge of <see cref="IUiDispatcher"/> — the only place that names Avalonia's dispatcher.</summary>
public sealed class AvaloniaUiDispatcher : IUiDispatcher
{
    public bool CheckAccess() => Dispatcher.UIThread.CheckAccess();

    public void Post(Action action) => Dispatcher.UIThread.Post(action);

    /// <summary>Runs the action at once when already on the thread; otherwise marshal there and wait for the action to finish.</summary>
    public Task InvokeAsync(Action action)
    {
        if (CheckAccess())
        {
            // Runs inline, so an exception reaches the caller directly instead of landing in the
            // returned task.
            action();
            return Task.CompletedTask;
        }
        // Off the UI thread, the returned task completes once the action has run there, and faults
        // if it throws.
        return Dispatcher.UIThread.InvokeAsync(action).GetTask();
    }
}
