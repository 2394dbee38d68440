using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Api;
using Bramenex.Client.Navigation;
using Chat = Bramenex.Client.Navigation.Route.Chat;
using Bramenex.Client.Platform;
using Bramenex.Client.Routines;
using Bramenex.Client.State;
using Bramenex.Client.ViewModels.Meetings;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Routines;

/// <summary>
/// One row of the page: the routine, how it is worded and whether it is running right now.
/// Flipping the switch hands the change to the page, which saves it.
/// </summary>
public sealed partial class RoutineRowViewModel : ObservableObject {
    private readonly Func<RoutineRowViewModel, bool, Task> setEnabled;
    /// <summary>
    /// Set while the switch is moved from code, so that only a flip by the user reaches
    /// `setEnabled` and gets saved.
    /// </summary>
    private bool syncing;

    internal RoutineRowViewModel(
        Routine routine,
        string line,
        string last,
        bool hasResult,
        string next,
        bool auto,
        bool running,
        bool enabled,
        Func<RoutineRowViewModel, bool, Task> setEnabled
    ) {
        Routine = routine;
        Line = line;
        LastRun = last;
        HasResult = hasResult;
        NextRun = next;
        Auto = auto;
        Running = running;
        this.setEnabled = setEnabled;
        // Goes through `Show` and runs after `setEnabled` is set, so the first value shown is
        // never saved back.
        Show(enabled);
    }

    public Routine Routine { get; }
    public string Name => Routine.Name;
    public string Line { get; }
    public string LastRun { get; }
    public bool HasResult { get; }
    public string NextRun { get; }
    public bool Auto { get; }
    public bool Running { get; }

    public string AutoText => "arbeitet selbstständig";
    public string AutoHelp => "Der Agent dieser Routine darf auch ohne Nachfrage Dateien schreiben und andere Dienste nutzen, soweit die automatische Prüfung es erlaubt.";
    public string ShowResultText => "Ergebnis ansehen";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(EnabledHelp))]
    private bool enabled;

    public string EnabledHelp => Enabled ? "Aktiv" : "Pausiert";

    partial void OnEnabledChanged(bool value) {
        if (!syncing) setEnabled(this, value);
    }

    /// <summary>
    /// Puts the switch back to the routine's saved value without saving again.
    /// </summary>
    internal void Reset() => Show(Routine.Enabled);

    private void Show(bool enabled) {
        syncing = true;
        try {
            Enabled = enabled;
        } finally {
            syncing = false;
        }
    }
}

/// <summary>
/// The Routines page. The list is a snapshot, rebuilt whenever routines, agents or chats change.
/// </summary>
public sealed partial class RoutinesPageViewModel : PageViewModel, ILeaveGuard, IDisposable {
    private readonly RoutinesContext ctx;
    private readonly Watches watches = new();

    // One switch in flight per routine, kept on this page so that it survives the snapshot
    // being rebuilt.
    private readonly Dictionary<string, bool> switching = [];

    public RoutinesPageViewModel(RoutinesContext ctx) {
        this.ctx = ctx;
        Rows = RowsNow();

        // Progress, a result and the Auto flag arrive on their own; so does knowing which routine
        // is running right now, which is the one row state that has to flip without anyone asking.
        watches.On(ctx.State, p => {
            // Any other property leaves the rows alone. A rebuild replaces every row object, so a
            // row captured earlier may no longer be on screen.
            if (p is nameof(AppState.Routines) or nameof(AppState.Agents) or nameof(AppState.Chats))
                Rows = RowsNow();
        });
    }

    public void Dispose() {
        watches.Dispose();
        // Closing the editor also drops its callbacks into this page.
        Editor = null;
    }

    public override string Title => "Routinen";
    public string EmptyTitle => "Noch keine Routinen";
    public string EmptyText => "Eine Routine erledigt eine Aufgabe regelmäßig für dich, zum Beispiel jeden Morgen um 8 Uhr.";
    public string NewText => "Neue Routine";
    public string RunNowText => "Jetzt starten";
    public string EditText => "Bearbeiten …";
    public string DeleteText => "Löschen …";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsEmpty))]
    public partial IReadOnlyList<RoutineRowViewModel> Rows { get; private set; }

    public bool IsEmpty => Rows.Count == 0;

    /// <summary>
    /// While set, the editor for this routine is open.
    /// </summary>
    [ObservableProperty] public partial RoutineEditorViewModel? Editor { get; private set; }

    [ObservableProperty] private string? alert;

    [RelayCommand]
    private void DismissAlert() => Alert = null;

    [RelayCommand]
    private void New() => OpenEditor(new Routine());

    [RelayCommand]
    private void Edit(RoutineRowViewModel row) => OpenEditor(row.Routine);

    private void OpenEditor(Routine routine) {
        Editor = new RoutineEditorViewModel(
            ctx,
            routine,
            close: () => Editor = null,
            deleted: DeleteAsync,
            mayDiscard: MayDiscardAsync
        );
    }

    /// <summary>
    /// Leaving is allowed without asking when no editor is open or it has no changes.
    /// </summary>
    public Task<bool> MayLeaveAsync() => MayDiscardAsync(Editor?.HasChanges == true);

    // Navigating away while the editor is open asks first, same as closing it. `changed` is
    // decided by the caller.
    private Task<bool> MayDiscardAsync(bool changed) => !changed
        ? Task.FromResult(true)
        : ctx.Dialogs.ConfirmAsync(new Confirmation(
            "Änderungen verwerfen?",
            "Was du hier geändert hast, ist dann weg.",
            "Verwerfen",
            Destructive: true,
            CanCancel: true
        ));

    [RelayCommand]
    private Task RunNow(RoutineRowViewModel row) => Attempt(async () => {
        var chatId = await ctx.Api.RunRoutineAsync(row.Routine.Id);
        ctx.Nav.Navigate(new Chat(chatId));
    });

    [RelayCommand]
    private async Task Delete(RoutineRowViewModel row) {
        if (await ConfirmDelete(ctx, row.Name)) await DeleteAsync(row.Routine.Id);
    }

    [RelayCommand]
    private void ShowResult(RoutineRowViewModel row) =>
        ctx.Nav.Navigate(new Chat(row.Routine.LastChatId));

    internal static Task<bool> ConfirmDelete(RoutinesContext ctx, string name) =>
        ctx.Dialogs.ConfirmAsync(new Confirmation(
            RoutineTexts.Format("Routine „{0}“ löschen?", name),
            "Die Chats, die sie schon angelegt hat, bleiben erhalten.",
            Texts.Common_Delete,
            Destructive: true,
            CanCancel: true
        ));

    private Task DeleteAsync(string id) => Attempt(() => ctx.Api.DeleteRoutineAsync(id));

    // Switching goes through the same failure path as everything else.
    //
    // But without resetting the switch on failure if whatever is showing *now* is something else:
    // another switch that was thrown since. Resetting there reverts somebody else's change.
    private async Task SetEnabled(RoutineRowViewModel row, bool enabled) {
        var id = row.Routine.Id;
        // Recorded before the await, so a rebuild during the round trip still shows this value. A
        // later flip of the same routine overwrites it.
        switching[id] = enabled;
        // Saves the routine as this row last saw it, with only `Enabled` replaced.
        var ok = await Attempt(() => ctx.Api.SaveRoutineAsync(row.Routine with { Enabled = enabled }));

        // Only if *this* switch is the latest one on record. `switching` must go with it —
        // otherwise `RowsNow` keeps showing *our* value.
        if (!switching.TryGetValue(id, out var wanted) || wanted != enabled) return;

        switching.Remove(id);
        // The row is looked up again because `Rows` may have been rebuilt during the save.
        // Resetting the captured row would touch an object no longer shown.
        if (!ok) Rows.FirstOrDefault(r => r.Routine.Id == id)?.Reset();
    }

    /// <summary>
    /// Only `CoreException` becomes an alert and `false`; any other exception reaches the caller.
    /// </summary>
    private async Task<bool> Attempt(Func<Task> action) {
        try {
            await action();
            return true;
        } catch (CoreException e) {
            Alert = RoutineTexts.Error(e);
            return false;
        }
    }

    private List<RoutineRowViewModel> RowsNow() {
        // Read once so every row is worded against the same instant.
        var now = ctx.Now();
        var s = ctx.State;

        return s.Routines.Select(r => {
            // With no matching agent, the line shows only the schedule and `auto` is false.
            var agent = s.Agents.FirstOrDefault(a => a.Id == r.AgentId);

            var line = agent is { } a
                ? RoutineTexts.Schedule(r.Schedule) + " · " + a.Name
                : RoutineTexts.Schedule(r.Schedule);

            return new RoutineRowViewModel(
                r,
                line,
                RoutineTexts.LastRun(r, now, ctx.Zone),
                hasResult: r.LastChatId.Length > 0 && s.Chats.Any(c => c.Id == r.LastChatId),
                RoutineTexts.NextRun(r, now, ctx.Zone),
                auto: agent?.Auto ?? false,
                running: s.Chats.Any(c => c.RoutineId == r.Id && c.Running),
                // Optimistic while a switch is in flight: without this the switch would snap back
                // for the round trip.
                enabled: switching.TryGetValue(r.Id, out var pending) ? pending : r.Enabled,
                SetEnabled
            );
        }).ToList();
    }
}
