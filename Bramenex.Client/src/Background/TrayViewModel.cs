/*
 * Backs the tray menu: it builds the open, quit and update-check commands and keeps the
 * next-routine text current. That text is computed once in the constructor and again each time
 * AppState reports a change to Routines. Refresh also re-announces HasUpdates, which is read live
 * from the update service. Dispose detaches the handler from the state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Routines;
using Bramenex.Client.State;
using Bramenex.Client.ViewModels;

namespace Bramenex.Client.Background;

// What the tray icon shows: the app's title, when its next routine runs (same wording as the page —
// see RoutineTexts), opening the window, quitting, and checking for updates.
public sealed partial class TrayViewModel : ObservableObject, IDisposable
{
    public TrayViewModel(AppState state, Action open, IAppLifetime lifetime,
        Func<DateTimeOffset>? now = null, TimeZoneInfo? zone = null,
        Updates.IUpdateService? updates = null, Func<Task<bool>>? showUpdates = null)
    {
        this.updates = updates;
        CheckUpdatesCommand = new AsyncRelayCommand(async () =>
        {
            // No update service means the command does nothing; a showUpdates that returns false
            // also stops it before any check.
            if (updates is null || showUpdates is not null && !await showUpdates()) return;
            // A downloaded update waiting for a restart is not checked for again.
            if (updates.State.Status != Updates.UpdateStatus.ReadyToRestart) await updates.CheckAsync();
        });
        this.state = state;
        this.now = now ?? (() => DateTimeOffset.Now);
        this.zone = zone ?? TimeZoneInfo.Local;
        OpenCommand = new RelayCommand(open);
        QuitCommand = new RelayCommand(lifetime.Quit);
        Refresh();
        state.PropertyChanged += OnState;
    }

    public void Dispose() => state.PropertyChanged -= OnState;

    public string ToolTip => "Bramenex";
    public string OpenText => "Bramenex öffnen";
    public string QuitText => "Bramenex beenden";
    public IRelayCommand OpenCommand { get; }
    public IRelayCommand QuitCommand { get; }

    public string CheckUpdatesText => "Nach Updates suchen …";
    public IAsyncRelayCommand CheckUpdatesCommand { get; }
    /// <summary>
    /// True for any update status other than Idle or UpToDate; false when there is no update
    /// service.
    /// </summary>
    public bool HasUpdates =>
        updates?.State.Status is not (null or Updates.UpdateStatus.Idle or Updates.UpdateStatus.UpToDate);

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasNextRoutine))]
    public partial string? NextRoutine { get; private set; }
    public bool HasNextRoutine => NextRoutine is not null;

    public void Refresh()
    {
        NextRoutine = RoutineTexts.NextRoutine(state.Routines, now(), zone);
        // HasUpdates has no stored value, so only this call tells bindings to read it again.
        OnPropertyChanged(nameof(HasUpdates));
    }

    private readonly AppState state;
    private readonly Func<DateTimeOffset> now;
    private readonly TimeZoneInfo zone;
    private readonly Updates.IUpdateService? updates;

    private void OnState(object? _, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Update status changes are not watched, so HasUpdates is only re-read when Routines
        // change or Refresh is called.
        if (e.PropertyName == nameof(AppState.Routines)) Refresh();
    }
}
