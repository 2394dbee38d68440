using Bramenex.Client.Api;
using Bramenex.Client.Platform;
using Bramenex.Client.Settings;
using Bramenex.Client.ViewModels.Meetings;
using Bramenex.Client.Wire;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Settings;

/// <summary>
/// Memory settings: the on/off switch and the notes the assistant carries across chats.
/// Reads the memory mirrored in the app state and changes it through the core API.
/// </summary>
public sealed partial class MemorySettingsViewModel : ObservableObject, IDisposable
{
    private readonly SettingsContext ctx;
    private bool syncing;
    private readonly Watches watches = new();

    /// <summary>Task for the switch behind the last on/off change.</summary>
    public Task Switching { get; private set; } = Task.CompletedTask;

    public MemorySettingsViewModel(SettingsContext ctx)
    {
        this.ctx = ctx;
        // Rows are built before the watch starts, and SyncEnabled shows the initial state without
        // sending it.
        Rows = RowsNow();
        SyncEnabled();
        watches.On(ctx.State, p =>
        {
            // Only changes to the memory refresh this screen.
            if (p == "Memory") MemoryChanged();
        });
    }

    /// <summary>
    /// Stops watching the app state.
    /// </summary>
    public void Dispose() => watches.Dispose();

    /// <summary>The memory as the app state holds it; null until it is known.</summary>
    private Memory? MemoryNow => ctx.State.Memory;

    // ----- State mirroring --------------------------------------------------

    /// <summary>The memory changed somewhere. Drop an edit that lost its row, then refresh.</summary>
    private void MemoryChanged()
    {
        if (MemoryNow is { } memory)
        {
            // Turning memory off closes any open edit, including the add row.
            if (!memory.Enabled)
                Editing = null;

            // Does the edit still have a home?
            if (Editing is { Length: > 0 } id && memory.Entries.All(e => e.Id != id))
                Editing = null;
        }

        Refresh();
        SyncEnabled();
    }

    /// <summary>Rebuild the rows and announce everything derived from the memory.</summary>
    private void Refresh()
    {
        Rows = RowsNow();
        foreach (var name in new[]
                 {
                     nameof(HasMemory), nameof(NoMemory), nameof(ShowEmpty), nameof(CountText),
                     nameof(Full), nameof(CanAdd), nameof(EnabledFooter), nameof(CanForget),
                     nameof(AddingNew), nameof(MaxLength), nameof(DraftCount),
                 })
            OnPropertyChanged(name);
    }

    // ----- Reading back -------------------------------------------------

    public bool HasMemory => MemoryNow is not null;

    /// <summary>Memory is not known yet; drives the layout's opposite panel. See <see cref="HasMemory"/>.</summary>
    public bool NoMemory => MemoryNow is null;

    public string EmptyText => SettingsTexts.Memory_Empty;
    public string UseText => SettingsTexts.Memory_Use;
    public string EnabledFooter =>
        MemoryNow?.Enabled == false
            ? SettingsTexts.Memory_OffFooter
            : SettingsTexts.Memory_OnFooter;

    #region Enabled

    /// <summary>The on/off switch. A user change is sent to the server.</summary>
    [ObservableProperty]
    public partial bool Enabled { get; set; }

    /// <summary>The error behind the last change, or null.</summary>
    [ObservableProperty]
    public partial string? Error { get; private set; }

    /// <summary>Show today's on/off without sending it back.</summary>
    private void SyncEnabled()
    {
        // Raise the flag before writing Enabled so that OnEnabledChanged sees a mirrored value and
        // does not send it back to the server. The finally block clears the flag even if a change
        // handler throws.
        syncing = true;
        try
        {
            Enabled = MemoryNow?.Enabled ?? false;
        }
        finally
        {
            syncing = false;
        }
    }

    partial void OnEnabledChanged(bool value)
    {
        // A toggle made before the memory is known is never sent. A value written by SyncEnabled
        // is not sent either.
        if (!syncing && MemoryNow is not null)
            Switching = Switch(value);
    }

    /// <summary>Turn memory on or off and mirror the answer; on failure show the error and restore the switch.</summary>
    private async Task Switch(bool on)
    {
        Error = null;
        try
        {
            var result = await ctx.Setup.Api().SetMemoryEnabledAsync(on, CancellationToken.None);
            // Only Enabled is merged into the known memory, so its notes are kept. Writing
            // ctx.State.Memory fires the "Memory" watch, which rebuilds the rows and re-syncs the
            // switch.
            ctx.State.Memory = ctx.State.Memory is { } current
                ? current with { Enabled = result.Enabled }
                : result;
        }
        catch (Exception error) when (error is not OperationCanceledException)
        {
            Error = ErrorTexts.For(error);
            // Put the switch back to the mirrored value. Because syncing is set during that write,
            // this does not start another Switch.
            SyncEnabled();
        }
    }

    #endregion

    // ----- Known facts -------------------------------------------------

    public string KnownHeading => SettingsTexts.Memory_Known;

    public string CountText => MemoryNow is { } memory
        ? SettingsRules.Format(SettingsTexts.Memory_Count, memory.Entries.Count, memory.Max)
        : "";

    /// <summary>
    /// Full turns true once the note count reaches Max; a Max of zero is always full.
    /// </summary>
    public bool Full => MemoryNow is { } memory && memory.Entries.Count >= memory.Max;

    public string FullText => SettingsTexts.Memory_Full;

    /// <summary>
    /// The empty message is hidden while the blank add row is open.
    /// </summary>
    public bool ShowEmpty => MemoryNow is { } memory && memory.Entries.Count == 0 && Editing != "";

    public string AddText => SettingsTexts.Memory_Add;
    /// <summary>Add is open only when memory is on with a free room, and no edit is open.</summary>
    public bool CanAdd => MemoryNow is { Enabled: true } && !Full && Editing == null;

    /// <summary>The memory notes as rows. Empty when none are stored.</summary>
    [ObservableProperty]
    public partial IReadOnlyList<NoteRow> Rows { get; private set; }

    /// <summary>The notes currently stored, as rows against the current edit.</summary>
    private List<NoteRow> RowsNow()
    {
        if (MemoryNow is not { } memory)
            return [];

        // The third argument is true while memory is off. The fourth allows editing only while
        // memory is on and no edit is open. The fifth marks the row under edit.
        return [.. memory.Entries.Select(e => new NoteRow(
            e,
            SettingsRules.MemoryDate(e.CreatedAt, ctx.Zone),
            !memory.Enabled,
            memory.Enabled && Editing == null,
            Editing == e.Id))];
    }

    /// <summary>Id of the row now being created (empty) or edited (its id). Null = not editing.</summary>
    [ObservableProperty]
    public partial string? Editing { get; private set; }

    /// <summary>
    /// Each row's edit flags and CanAdd, ShowEmpty and AddingNew depend on Editing, so every change
    /// rebuilds them.
    /// </summary>
    partial void OnEditingChanged(string? value) => Refresh();

    /// <summary>The editor's text, held as the user types up to the limit.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DraftCount))]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    public partial string Draft { get; set; } = "";

    partial void OnDraftChanged(string value)
    {
        // Writing Draft runs this handler again. The loop stops once NoteCut returns its input
        // unchanged.
        var cut = SettingsRules.NoteCut(value, MaxLength);
        if (cut != value)
            Draft = cut;
    }

    /// <summary>True while a save is in progress.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSave))]
    public partial bool Busy { get; private set; }

    /// <summary>The error behind the editor's last save, or null.</summary>
    [ObservableProperty]
    public partial string? EditError { get; private set; }

    public bool AddingNew => Editing == "";

    /// <summary>
    /// Falls back to 200 when the memory is unknown or gives no positive limit.
    /// </summary>
    public int MaxLength => MemoryNow is { MaxLength: > 0 } memory ? memory.MaxLength : 200;

    public string DraftCount => SettingsRules.Format(
        SettingsTexts.Memory_Length,
        SettingsRules.NoteLength(Draft), MaxLength);

    /// <summary>
    /// A draft of only whitespace cannot be saved. Busy blocks a second save while one is running.
    /// </summary>
    public bool CanSave => !Busy && Draft.Trim().Length > 0;

    public string EntryLabel => SettingsTexts.Memory_Entry;
    public string Placeholder => SettingsTexts.Memory_Placeholder;
    public string SaveText => SettingsTexts.Memory_Save;
    public string CancelText => SettingsTexts.Common_Cancel;

    private void Start(string id, string text)
    {
        Draft = text;
        EditError = null;
        Editing = id;
    }

    /// <summary>Opens the blank add row. Does nothing when adding is closed.</summary>
    [RelayCommand]
    private void Add() { if (CanAdd) Start("", ""); }

    /// <summary>Opens the edit row. Does nothing when the row cannot be edited.</summary>
    [RelayCommand]
    private void Edit(NoteRow row) { if (row.CanEdit) Start(row.Id, row.Text); }

    [RelayCommand] private void CancelEdit() => Editing = null;

    [RelayCommand]
    private async Task Save()
    {
        // The trimmed text is what gets stored, so "  a " is saved as "a".
        var text = Draft.Trim();
        // These guards repeat CanSave and add the Editing check, because the command runs without
        // a CanExecute. An empty id means a new note.
        if (Editing is not { } id || text.Length == 0 || Busy) return;
        Busy = true;
        EditError = null;
        try
        {
            var api = ctx.Setup.Api();
            if (id.Length == 0)
                await api.AddNoteAsync(text, CancellationToken.None);
            else
                await api.ChangeNoteAsync(id, text, CancellationToken.None);

            // Close the editor only if it still shows this same edit. During the await the user
            // may have cancelled or opened another row.
            if (Editing == id)
                Editing = null;
        }
        catch (Exception error) when (error is not OperationCanceledException)
        {
            EditError = SettingsRules.NoteError(error);
        }
        finally
        {
            Busy = false;
        }
    }

    /// <summary>Delete this memory note.</summary>
    [RelayCommand]
    private Task Delete(NoteRow row) =>
        Attempt(api => api.DeleteNoteAsync(row.Id, CancellationToken.None));

    // ----- Your data ------------------------------------------------

    public string DataHeading => SettingsTexts.Memory_YourData;

    public string DataText => SettingsTexts.Memory_DataText;

    public string ForgetText => SettingsTexts.Memory_ForgetAll;

    /// <summary>Forget-all is open only while there is a note to forget.</summary>
    public bool CanForget => MemoryNow?.Entries is { Count: > 0 };

    /// <summary>Ask, then forget every note.</summary>
    [RelayCommand]
    private async Task ForgetAll()
    {
        // Declining the confirmation leaves everything as it was.
        if (!await ctx.Dialogs.ConfirmAsync(new Confirmation(
                SettingsTexts.Memory_ForgetTitle,
                SettingsTexts.Memory_ForgetMessage,
                SettingsTexts.Memory_ForgetConfirm, Destructive: true)))
            return;

        // Close any editor first so that no edit is left pointing at a deleted note.
        Editing = null;
        await Attempt(api => api.DeleteAllNotesAsync(CancellationToken.None));
    }

    /// <summary>Runs one memory change, surfacing a failure on the screen.</summary>
    private async Task Attempt(Func<CoreApi, Task> call)
    {
        Error = null;
        try
        {
            await call(ctx.Setup.Api());
        }
        catch (Exception error) when (error is not OperationCanceledException)
        {
            // Delete and forget failures share Error with the switch. Save failures go to
            // EditError instead.
            Error = ErrorTexts.For(error);
        }
    }
}

/// <summary>One model connection, bound in the list layout.</summary>
/// <param name="Connection">The connection itself.</param>
public sealed record ConnectionRow(Connection Connection)
{
    public string Name => Connection.Name;

    public string BaseURL => Connection.BaseURL;

    public bool Managed => Connection.Managed;

    /// <summary>A managed connection never gets a remove button.</summary>
    public bool CanRemove => !Managed;

    public string ManagedText => SettingsTexts.Models_Managed;

    public string RemoveText => SettingsTexts.Models_Remove;
}
