/*
 * Keeps an observable list of row view models in step with a chat's transcript, and drives a
 * working mark and spoken announcements from the chat's running and waiting state. The constructor
 * hooks transcript changes and property changes on the context's state and model, then runs Sync
 * once. Sync reconciles the rows, then calls Live for the live edge and Status to raise status
 * properties and announce a new error. Meeting hooks turn steps rows into changes rows and route
 * answer citations. A small record at the end carries one entry of the model picker.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Navigation;
using Bramenex.Client.Wire;
using Bramenex.Client.ViewModels.Meetings;
using Bramenex.Client.Chats;

namespace Bramenex.Client.ViewModels.Chats;

/// Meeting mode: which fields hold the notes, what acting on one
/// means, and where citations go
// Fields is evaluated at open, so pass plain actions, not closures over the
// window that is still constructing
public sealed record MeetingHooks(
    Func<IReadOnlyList<MeetingField>> Fields,
    Action<string> Select,
    Action<IReadOnlyList<int>> Cite,
    Action<string>? Failed = null);

/// The correspondence as a list: one row per thing the chat did, with
/// the visible steps under it
public sealed partial class ChatViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Rows follows the order of transcript.RowsWhile after each Sync, and unchanged rows keep the
    /// same instances.
    /// </summary>
    public ObservableCollection<ChatRowViewModel> Rows { get; } = [];
    public string WorkingLabel { get; private set; } = "";

    readonly ChatContext ctx;
    readonly ChatTranscript transcript;
    readonly MeetingHooks? meeting;
    readonly ICommand? cite;
    Chat chat;
    /// <summary>
    /// The last error announced, so one error is spoken only once.
    /// </summary>
    string? saidError;
    /// <summary>
    /// Shared by every steps row; Live clears its SaidSteps unless the chat is running and the last
    /// row is a steps row.
    /// </summary>
    readonly ChatKeeps keeps;
    readonly Watches watches = new();

    public ChatViewModel(ChatContext ctx, string chatId, MeetingHooks? meeting = null)
    {
        this.ctx = ctx;
        this.keeps = new ChatKeeps(ctx);
        this.meeting = meeting;
        ChatId = chatId;
        chat = ctx.Model.Chat(chatId);
        transcript = ctx.Model.Open(chatId);
        // The command is created only when the hooks supply Cite and it ignores a null list;
        // otherwise answer rows get a null command.
        if (meeting?.Cite is { } citeThem) cite = new RelayCommand<IReadOnlyList<int>>(s => { if (s is not null) citeThem(s); });
        // Composer is created before Sync runs, because Status and the state handlers call
        // Composer.Refresh.
        Composer = new ComposerViewModel(ctx, chatId, meeting is not null, this);
        transcript.Changed += Sync;
        // Registers the removal of Sync with watches, so disposing watches detaches it from the
        // transcript.
        watches.Add(() => transcript.Changed -= Sync);
        // Only load and error changes rerun Status; other transcript properties are ignored here.
        watches.On(transcript, p => { if (p is nameof(ChatTranscript.Error) or nameof(ChatTranscript.ErrorCode) or nameof(ChatTranscript.Loaded)) Status(); });
        watches.On(ctx.State, p =>
        {
            switch (p)
            {
                case nameof(ChatContext.State.Chats):
                    var fresh = ctx.Model.Chat(chatId);
                    if (fresh == chat) break;
                    // The flag is read before the swap because RowsWhile takes it: a change needs
                    // a full Sync, otherwise Live is enough.
                    var wasRunning = Running || Waiting;
                    chat = fresh;
                    // The last step's spinner has to know the chat stopped
                    if (wasRunning != (Running || Waiting)) Sync(); else Live();
                    foreach (var f in Rows.OfType<FilesRowViewModel>()) f.Rebuild();
                    Composer.Refresh();
                    break;
                case nameof(ChatContext.State.Connectors) or nameof(ChatContext.State.Memory):
                    foreach (var r in Rows.OfType<StepsRowViewModel>()) r.Refresh();
                    break;
                case nameof(ChatContext.State.Agents) or nameof(ChatContext.State.DefaultModel) or nameof(ChatContext.State.Connections):
                    Composer.Refresh();
                    break;
            }
        });
        watches.On(ctx.Model, p => { if (p == nameof(ChatContext.Model.Models)) Composer.Refresh(); });
        // Fills Rows from the transcript that was just opened.
        Sync();
    }

    public void Dispose()
    {
        // Watches go first so that no handler reaches rows that are being disposed.
        watches.Dispose();
        foreach (var row in Rows) row.Dispose();
        Composer.Dispose();
    }

    public string ChatId { get; }
    public Chat Chat => chat;
    public ComposerViewModel Composer { get; }
    public bool Running => chat?.Running ?? false;
    public bool Waiting => chat?.Waiting ?? false;
    public bool IsMeetingChat => meeting is not null;
    internal Action<string>? Failed => meeting?.Failed;
    public bool IsLoading => !transcript.Loaded && transcript.Error is null;
    public bool IsEmpty => transcript.Loaded && transcript.Messages.Count == 0 && transcript.Error is null;
    /// <summary>
    /// True while loading or on error as well, since it only negates IsEmpty.
    /// </summary>
    public bool HasMessages => !IsEmpty;
    public bool ShowWorking { get; private set; }
    string saidWorking = "";
    public string? Error => transcript.Error;
    public bool HasError => Error is not null;
    /// <summary>
    /// Only outside meeting mode, and only for the no_connection code.
    /// </summary>
    public bool ShowSetup => transcript.ErrorCode == "no_connection" && meeting is null;
    public string SetupText => ChatTexts.Error_SetUpConnection;

    [RelayCommand]
    void SetUp() => ctx.Nav.Navigate(new Route.Settings(SettingsPane.Models));

    // Questions rename the sessions they opened; nothing kept their old names
    public void RefreshChanges()
    {
        foreach (var row in Rows.OfType<ChangesRowViewModel>()) row.Refresh();
    }

    void Status()
    {
        OnPropertyChanged(nameof(IsLoading));
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(HasMessages));
        OnPropertyChanged(nameof(Error));
        OnPropertyChanged(nameof(HasError));
        OnPropertyChanged(nameof(ShowSetup));
        Composer.Refresh();
        // Speaks only when the error changes to a non-null value; a cleared error resets
        // saidError, so the same error is spoken again if it comes back.
        if (Error != saidError && Error is { } e) ctx.Announcer.Announce(e, urgent: true);
        saidError = Error;
    }

    void Sync()
    {
        // Both lookups need unique ids, because ToDictionary throws on a duplicate.
        var messages = transcript.Messages.ToDictionary(m => m.Id);
        var current = Rows.ToDictionary(r => r.Id);
        var fresh = new List<ChatRowViewModel>();
        // The last step's spinner stops the instant the chat stops, from the
        // chat's own state
        foreach (var row in transcript.RowsWhile(Running || Waiting))
        {
            // A row with the same id is reused only if Same holds; otherwise the old one is
            // disposed and a fresh one is made.
            if (current.Remove(row.Id, out var old) && Same(old, row)) fresh.Add(old);
            else { old?.Dispose(); fresh.Add(Make(row, messages)); }
        }
        // Whatever is left in current belongs to ids the transcript no longer produces.
        foreach (var gone in current.Values) gone.Dispose();
        // Only positions that changed identity, so unchanged rows keep focus.
        // Writes go through the setter, because AlternationIndex binds to OneTime
        for (var i = 0; i < fresh.Count; i++)
            if (i >= Rows.Count || !ReferenceEquals(Rows[i], fresh[i]))
            { if (i < Rows.Count) Rows[i] = fresh[i]; else Rows.Add(fresh[i]); }
        while (Rows.Count > fresh.Count) Rows.RemoveAt(Rows.Count - 1);
        // A merged group's chips may have grown while its Files row already exists
        foreach (var f in fresh.OfType<FilesRowViewModel>()) f.Rebuild();
        Live();
        Status();
    }

    /// <summary>
    /// Only refs or message ids are compared; any other pair counts as the same. For example, a
    /// steps row whose refs grew from [a] to [a, b] is rebuilt.
    /// </summary>
    static bool Same(ChatRowViewModel vm, TranscriptRow row) => (vm, row) switch
    {
        (StepsRowViewModel step, TranscriptRow.Steps s) => step.Refs.SequenceEqual(s.Refs),
        (ChangesRowViewModel change, TranscriptRow.Steps s) => change.Refs.SequenceEqual(s.Refs),
        (FilesRowViewModel files, TranscriptRow.Files f) => files.MessageIds.SequenceEqual(f.MessageIds),
        _ => true
    };

    /// <summary>
    /// Indexing items throws if a row names a message that is not in the transcript.
    /// </summary>
    ChatRowViewModel Make(TranscriptRow row, Dictionary<string, MessageItem> items) => row switch
    {
        TranscriptRow.User u => new UserRowViewModel(items[u.MessageId], ctx, ChatId),
        TranscriptRow.Text t => new AnswerRowViewModel(items[t.MessageId], ctx.State, cite),
        TranscriptRow.Steps s when meeting is not null => new ChangesRowViewModel(s, Of(s, items), meeting.Fields, meeting.Select),
        TranscriptRow.Steps s => new StepsRowViewModel(ctx, ChatId, s, Of(s, items), transcript, keeps),
        TranscriptRow.Files f => new FilesRowViewModel(ctx, ChatId, f, f.MessageIds.Select(id => items[id]).ToList(), transcript),
        _ => throw new ArgumentOutOfRangeException(nameof(row))
    };

    /// <summary>
    /// Distinct message ids in ref order: refs on m1, m1 and m2 give [m1, m2].
    /// </summary>
    static List<MessageItem> Of(TranscriptRow.Steps s, Dictionary<string, MessageItem> items)
        => s.Refs.Select(r => r.MessageId).Distinct().Select(id => items[id]).ToList();

    /// The live edge: the working mark, and the collapses that only mean
    /// something while it is running
    void Live()
    {
        // Waiting counts here, but streaming and the working mark use Running alone.
        var running = Running || Waiting;
        var last = transcript.Messages.Count > 0 ? transcript.Messages[^1].Id : null;
        if (!(running && Rows.Count > 0 && Rows[^1] is StepsRowViewModel)) keeps.SaidSteps = "";
        for (var i = 0; i < Rows.Count; i++)
        {
            // Answer row ids are "t:" plus the message id, so with a last message of m7 only row
            // t:m7 streams.
            if (Rows[i] is AnswerRowViewModel a) { a.Streaming = Running && a.Id == "t:" + last; continue; }
            if (Rows[i] is not StepsRowViewModel step) continue;
            // Only the final steps row is live, and only while the chat runs or waits.
            step.Live = running && i == Rows.Count - 1;
            step.ShowNotes();
        }
        var tail = Rows.Count > 0 ? Rows[^1] : null;
        // In meeting mode it shows whenever the chat runs; otherwise only when the tail is a user
        // row, an answer row or there are no rows.
        ShowWorking = Running && (meeting is not null || tail is UserRowViewModel or AnswerRowViewModel or null);
        // A user tail or no rows reads as thinking, or reading in meeting mode; any other tail
        // reads as busy.
        WorkingLabel = tail is UserRowViewModel or null ? (meeting is null ? ChatTexts.Working_Thinking : ChatTexts.Working_Reading) : ChatTexts.Working_Busy;
        OnPropertyChanged(nameof(ShowWorking));
        OnPropertyChanged(nameof(WorkingLabel));
        var spoken = ShowWorking ? WorkingLabel : "";
        // Speaks only when a non-empty label changes; hiding resets saidWorking, so the next
        // showing is spoken.
        if (spoken != saidWorking && spoken.Length > 0) ctx.Announcer.Announce(spoken);
        saidWorking = spoken;
        OnPropertyChanged(nameof(Running));
        OnPropertyChanged(nameof(Waiting));
    }
}

/// One row of the model picker
public sealed record ModelChoice(string Id, string Title, string Detail, bool Checked)
{
    // Read-only means disabled, and a disabled tile is skipped, so its
    // accessible name has to say why without it
    public string AccessibleName => Detail.Length > 0 ? $"{Title}, {Detail}" : Title;
    /// <summary>
    /// Set only through init, so a choice built without it has no command.
    /// </summary>
    public ICommand? Choose { get; init; }
}
