using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Bramenex.Client.Api;
using Bramenex.Client; using Bramenex.Client.Navigation; using Route = Bramenex.Client.Navigation.Route;
using Bramenex.Client.Wire;
using Bramenex.Client.Wire.Bodies;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Bramenex.Client.Chats;

public sealed partial class ChatsModel : ObservableObject, IDisposable {
    private readonly Bramenex.Client.State.AppState state;
    private readonly INavigator nav;

    private readonly System.Collections.Generic.Dictionary<string, ChatTranscript> transcripts = new();
    private readonly System.Collections.Generic.Dictionary<string, ChatDraft> drafts = new();

    public System.Threading.Tasks.Task Loading { get; private set; } = System.Threading.Tasks.Task.CompletedTask;

    public ChatsModel(Bramenex.Client.State.AppState state, INavigator nav) {
        Models = ValueList<ModelInfo>.Empty;
        this.state = state;
        this.nav = nav;
        state.ChatActivity += OnActivity;
        state.Resynced += OnResynced;
        state.PropertyChanged += OnStateChanged;
    }

    /// <summary>
    /// AppState holds these handlers. Without removing them it keeps this model reachable and keeps
    /// calling it.
    /// </summary>
    public void Dispose() {
        state.ChatActivity -= OnActivity;
        state.Resynced -= OnResynced;
        state.PropertyChanged -= OnStateChanged;
    }

    public Bramenex.Client.State.AppState State { get => state; }
    public INavigator Nav { get => nav; }

    [ObservableProperty] public partial System.Collections.Generic.IReadOnlyList<ModelInfo> Models { get; private set; }
    [ObservableProperty] private string? alert;

    [ObservableProperty] private bool meetingChatShown;
    private readonly System.Collections.Generic.Dictionary<string, Chat> extra = new();
    /// <summary>How long a send with pictures runs before the draft says they are being read.</summary>
    internal System.TimeSpan ReadingAfter { get; set; } = System.TimeSpan.FromSeconds(1);
    /// <summary>Changes sent to the core that it hasn't answered yet. They are applied again
    /// whenever State.Chats is replaced, so a fresh list does not undo them while they wait.</summary>
    private readonly System.Collections.Generic.List<(string ChatId, System.Func<Chat, Chat> Change)> pending = new();
    /// <summary>Which chat was opened for each meeting.</summary>
    private readonly System.Collections.Generic.Dictionary<string, string> meetingChats = new();

    /// <summary>
    /// State.Chats wins; extra only covers chats the list does not hold yet.
    /// </summary>
    public Chat? Chat(string id)
        => state.Chats.FirstOrDefault(c => c.Id == id) ?? extra.GetValueOrDefault(id);

    public ChatTranscript? Transcript(string chatId) => transcripts.GetValueOrDefault(chatId);

    /// <summary>
    /// The first ask for a chat creates its draft, so this never returns null.
    /// </summary>
    public ChatDraft Draft(string chatId) => drafts.TryGetValue(chatId, out var d) ? d : drafts[chatId] = new();

    private CoreApi Api => state.Api ?? throw CoreException.CoreDown("core not running");

    private void OnActivity(object? sender, CoreEvent e) {
        switch (e) {
        case MessageEvent m:
            var t = Transcript(m.ChatId);
            if (t is not null && t.Upsert(m.Message)) {
                var current = nav.Current as Route.Chat;
                // The preview opens by itself only for a message Upsert reports as new in the chat
                // being viewed, when no person closed it and it fits.
                if (current is not null && current.Id == m.ChatId && !t.PreviewOpen && !t.PreviewClosedByPerson && PreviewFits)
                    t.PreviewOpen = true;
            }
            break;
        case DeltaEvent d:
            var td = Transcript(d.ChatId);
            if (td is not null) td.Append(d.Text, d.MessageId);
            break;
        case ThinkingEvent th:
            var tt = Transcript(th.ChatId);
            if (tt is not null) tt.AppendThinking(th.Text, th.MessageId);
            break;
        case TurnEndEvent end:
            var ended = Transcript(end.ChatId);
            if (ended is not null) {
                var error = end.Error;
                // A turn that ended without error clears the shown error.
                ended.SetError(error is null ? null : TurnErrorText(ended, error), error?.Code);
            }
            break;
        }
    }

    /// <summary>The turn stopped. When the provider refused it and the conversation holds
    /// pictures, the pictures are the likely reason, and that is what gets said.</summary>
    private static string TurnErrorText(ChatTranscript t, WireError e)
        => e.Code == "upstream"
           && t.Messages.Any(m => m.Attachments.Any(a => a.Kind == "image"))
            ? ChatTexts.Error_UpstreamImages
            : ErrorTexts.For(new CoreException(e.Code, e.Message));

    private void OnResynced(object? sender, System.EventArgs e) {
        // Keys are copied before looping. Loading keeps only the last task started, which here is
        // the models refresh.
        foreach (var id in transcripts.Keys.ToList())
            Loading = LoadAsync(id);
        Loading = RefreshModelsAsync();
    }

    private void OnStateChanged(object? sender, PropertyChangedEventArgs e) {
        switch (e.PropertyName) {
        case nameof(state.Chats):
            KeepPending();
            // A chat held in extra is dropped once the list has it, since Chat() looks in
            // State.Chats first.
            foreach (var id in extra.Keys.Where(id => state.Chats.Any(c => c.Id == id)).ToList())
                extra.Remove(id);
            break;
        case nameof(state.Connections):
            Loading = RefreshModelsAsync();
            break;
        }
    }

    public ChatTranscript Open(string chatId) {
        if (transcripts.TryGetValue(chatId, out var t)) {
            // Reopening a transcript whose load failed tries the load again.
            if (t.LoadFailed) Loading = LoadAsync(chatId);
            return t;
        }
        t = new ChatTranscript();
        transcripts[chatId] = t;
        Loading = LoadAsync(chatId);
        return t;
    }

    private async System.Threading.Tasks.Task LoadAsync(string chatId) {
        if (!transcripts.TryGetValue(chatId, out var t)) return;
        // Only the error set by the earlier failed load is cleared when this load succeeds; an
        // error that arrived since, such as a turn error, stays.
        string? loadError = t.LoadFailed ? t.Error : null;
        t.LoadFailed = false;
        var since = t.BeginLoad();
        try {
            var chat = await Api.GetChatAsync(chatId);
            // The chat may have been forgotten, or forgotten and opened again, while this awaited.
            // A reply for a transcript that is no longer the one in the dictionary must not fill
            // it, so it only ends its load and stops.
            if (!ReferenceEquals(transcripts.GetValueOrDefault(chatId), t))
                { t.EndLoad(); return; }
            t.Replace(chat.Messages, since);
            t.Loaded = true;
            if (loadError is not null && t.Error == loadError)
                t.SetError(null, null);
        } catch (Exception e) when (e is CoreException or System.OperationCanceledException) {
            // BeginLoad is paired with EndLoad on every path where Replace does not run.
            t.EndLoad();
            // A failure for a transcript that was dropped meanwhile marks nothing, so a later Open
            // does not see a stale failure.
            if (!ReferenceEquals(transcripts.GetValueOrDefault(chatId), t)) return;
            t.LoadFailed = true;
            t.SetError(ErrorTexts.For(e), (e as CoreException)?.Code);
        }
    }

    /// <summary>Drops what the client has ever seen of a chat.</summary>
    public void Forget(string chatId) {
        transcripts.Remove(chatId);
        drafts.Remove(chatId);
        extra.Remove(chatId);
    }

    public async System.Threading.Tasks.Task RefreshModelsAsync() {
        // With no core running this returns quietly instead of throwing as Api would.
        if (state.Api is null) return;
        try {
            var list = await Api.ModelsAsync();
            // Assigned only when the list differs, so an equal list raises no change.
            if (!list.SequenceEqual(Models)) Models = list;
        } catch (Exception e) when (e is CoreException or System.OperationCanceledException) {
            // the set in the picker stays what it was; there is nothing better to show
        }
    }

    public async System.Threading.Tasks.Task<bool> NewChatAsync(string? agentId = null) {
        try {
            // With no agent given and no built-in agent, the empty string is passed on.
            await StartChatAsync(agentId ?? state.BuiltinAgent?.Id ?? "");
            return true;
        } catch (Exception e) when (e is CoreException or System.OperationCanceledException) {
            Alert = ErrorTexts.For(e);
            return false;
        }
    }

    public async System.Threading.Tasks.Task StartChatAsync(string agentId) {
        // An unused chat for the same agent is reused instead of a new one being created.
        var fresh = ChatRules.UnusedChat(state.Chats, agentId);
        if (fresh is not null) {
            nav.Navigate(new Route.Chat(fresh.Id));
            return;
        }
        var chat = await Api.CreateChatAsync(new NewChat(agentId));
        // A new chat may not be in State.Chats yet. Keeping it in extra lets Chat(id) find it as
        // soon as the route opens.
        if (state.Chats.All(c => c.Id != chat.Id))
            extra[chat.Id] = chat;
        nav.Navigate(new Route.Chat(chat.Id));
    }

    public async System.Threading.Tasks.Task<bool> SendAsync(string chatId) {
        var draft = Draft(chatId);
        var text = draft.Text.Trim();
        var files = draft.Attachments;
        bool pictures = files.Count > 0;
        // Text is trimmed first, so whitespace alone with no files sends nothing. A second send
        // while one runs is refused and the draft is left as it is.
        if ((text.Length == 0 && files.Count == 0) || draft.Sending) return false;
        var t = Open(chatId);
        // The draft is emptied before the await so the box is clear while sending; the catch puts
        // text and files back.
        draft.Text = "";
        draft.Attachments = System.Array.Empty<string>();
        draft.Sending = true;
        t.SetError(null, null);
        using var hint = new System.Threading.CancellationTokenSource();
        // Not awaited: it only flips Reading if the send is still running after ReadingAfter.
        if (pictures) _ = SayReading(draft, hint.Token);
        try {
            if (pictures && Pasted is { } own) await System.Threading.Tasks.Task.Run(() => own.MarkSent(files));
            await Api.SendMessageAsync(chatId, text, files);
            return true;
        } catch (Exception e) when (e is CoreException or System.OperationCanceledException) {
            // The draft is gone only when the chat was forgotten during the send. Its pictures are
            // then discarded instead of put back.
            if (!drafts.ContainsKey(chatId)) {
                foreach (var path in files) Pasted?.Discard(path);
                return false;
            }
            // Only a 4xx refusal marks the pictures unsent again; other failures leave them
            // marked.
            if (e is CoreException { Status: >= 400 and < 500 } && Pasted is { } own)
                await System.Threading.Tasks.Task.Run(() => own.UnmarkSent(files));
            draft.Restore(text, files);
            t.SetError(FileRules.RefusedText(e, files) ?? SendErrorText(e), (e as CoreException)?.Code);
            return false;
        } finally {
            // The hint is cancelled before Reading is cleared, so a delay that ends late cannot
            // switch Reading back on.
            hint.Cancel();
            draft.Reading = false;
            draft.Sending = false;
        }
    }

    /// <summary>
    /// Marks the draft as reading its pictures once sending has taken longer than
    /// ReadingAfter; nothing happens if the send finishes first.
    /// </summary>
    private async System.Threading.Tasks.Task SayReading(ChatDraft draft, System.Threading.CancellationToken ct) {
        try {
            await System.Threading.Tasks.Task.Delay(ReadingAfter, ct);
            if (!ct.IsCancellationRequested) draft.Reading = true;
        } catch (System.OperationCanceledException) { }
    }

    public PastedImages? Pasted { get; set; }

    /// <summary>Whether the preview can be open and still leave the turns readable.</summary>
    public bool PreviewFits { get; set; }

    /// <summary>
    /// Opens the preview. With a target (a clicked path) it shows that; otherwise, when
    /// nothing is shown yet, it shows the file the chat last wrote.
    /// </summary>
    public void OpenPreview(string chatId, PreviewTarget? target = null) {
        var t = Transcript(chatId);
        if (t is null) return;
        if (target is not null) t.Show(target);
        else if (t.Preview is null) {
            var latest = t.Files.FirstOrDefault(f => f.Writes.Count > 0);
            if (latest is not null) t.Show(new PreviewTarget(latest.Path));
        }
        t.PreviewOpen = true;
    }

    /// <summary>
    /// Closes the preview and notes that a person closed it, so new messages do not
    /// open it again on their own.
    /// </summary>
    public void ClosePreview(string chatId) {
        var t = Transcript(chatId);
        if (t is null || !t.PreviewOpen) return;
        t.PreviewOpen = false;
        t.PreviewClosedByPerson = true;
    }

    /// <summary>The preview button: closes the open preview (recording that it was closed by hand), or reopens the shelf/latest file.</summary>
    public void TogglePreview(string chatId) {
        var t = Transcript(chatId);
        if (t is not null && t.PreviewOpen) ClosePreview(chatId);
        else OpenPreview(chatId);
    }

    public static string SendErrorText(System.Exception e)
        => e is CoreException { Code: "not_found" } ce && ce.Message.StartsWith("skill ", System.StringComparison.Ordinal)
            ? ChatTexts.Error_MissingSkill
            : MeetingChatRules.Error(e) ?? ErrorTexts.For(e);

    /// <summary>Stops the running turn and whatever is waiting on a person inside it.</summary>
    public System.Threading.Tasks.Task<bool> CancelAsync(string chatId, System.Action<string>? failed = null)
        => Attempt(api => api.CancelTurnAsync(chatId), failed);

    public System.Threading.Tasks.Task<bool> AnswerAsync(string chatId, string toolCallId, bool allow, bool always = false)
        => Attempt(api => api.ApproveAsync(chatId, toolCallId, allow, always));

    public System.Threading.Tasks.Task<bool> RenameAsync(string chatId, string title)
        => Attempt(async api => Keep(await api.PatchChatAsync(chatId, new ChatPatch { Title = title })));

    public System.Threading.Tasks.Task<bool> SetModelAsync(string chatId, string model)
        => Attempt(async api => Keep(await api.PatchChatAsync(chatId, new ChatPatch { Model = model })));

    public System.Threading.Tasks.Task<bool> SetAutoAsync(string chatId, bool on)
        => Patch(chatId, c => c.Auto, (c, v) => c with { Auto = v }, on, new ChatPatch { Auto = on });

    public System.Threading.Tasks.Task<bool> SetEffortAsync(string chatId, string? level)
        => Patch(chatId, c => c.Effort, (c, v) => c with { Effort = v }, level, new ChatPatch { Effort = level });

    public System.Threading.Tasks.Task<bool> SetFolderAsync(string chatId, string? path)
        => Patch(chatId, c => c.Folder, (c, v) => c with { Folder = v }, path, new ChatPatch { Folder = path });

    public System.Threading.Tasks.Task<bool> SetSkillsAsync(string chatId, System.Collections.Generic.IReadOnlyList<string> ids) {
        var value = ValueList.Of(ids);
        return Patch(chatId, c => c.Skills, (c, v) => c with { Skills = v }, value, new ChatPatch { Skills = value });
    }

    /// <summary>What the chart shows: the chat's own answer about what its turns may use, or where it has not given one yet, whatever the agent brings.</summary>
    public System.Collections.Generic.IReadOnlyList<string> ConnectorsInUse(Chat chat)
        => chat.Connectors ?? state.Agents.FirstOrDefault(a => a.Id == chat.AgentId)?.Connectors ?? System.Array.Empty<string>();

    /// <summary>
    /// One connector in or out of the chat. The chart is all of them rather than what is
    /// in use: an id you cannot see is not one you can take back out or put back in.
    /// </summary>
    public System.Threading.Tasks.Task<bool> SetConnectorAsync(string chatId, string id, bool on) {
        var chat = Chat(chatId);
        if (chat is null) return System.Threading.Tasks.Task.FromResult(false);
        var inUse = ConnectorsInUse(chat);
        // The result follows the order of state.Connectors, and ids not in it fall out. With
        // connectors a, b, c in use as b, turning c on gives b, c.
        var value = ValueList.Of(state.Connectors.Select(c => c.Id).Where(c => c == id ? on : inUse.Contains(c)));
        return Patch(chatId, c => c.Connectors, (c, v) => c with { Connectors = v }, value,
                     new ChatPatch { Connectors = value });
    }

    public System.Threading.Tasks.Task<bool> ArchiveAsync(string chatId, bool on) {
        // The route leaves the chat before the patch is sent and does not come back if the core
        // refuses.
        if (on && nav.Current is Route.Chat current && current.Id == chatId)
            nav.Navigate(new Route.Home());
        return Patch(chatId, c => c.Archived, (c, v) => c with { Archived = v }, on, new ChatPatch { Archived = on });
    }

    private void KeepPending() {
        if (pending.Count == 0) return;
        // Waiting changes are applied in the order they were made, so two changes to one chat
        // stack and the later one wins.
        var shown = ValueList.Of(state.Chats.Select(c => pending.Where(p => p.ChatId == c.Id)
                                                                .Aggregate(c, (chat, p) => p.Change(chat))));
        // The list is written only when it differs. If writing State.Chats raises this change
        // again, the next pass finds it equal and stops.
        if (!shown.Equals(state.Chats)) state.Chats = shown;
    }

    /// <summary>Changes one per-chat setting: shows the new value at once, and puts the old one back if the core refuses it.</summary>
    private async System.Threading.Tasks.Task<bool> Patch<T>(
        string chatId, System.Func<Chat, T> get, System.Func<Chat, T, Chat> with, T value, ChatPatch patch) {
        var chat = Chat(chatId);
        // A chat that is not known here has nothing to show at once, so the patch is only sent.
        if (chat is null) return await Attempt(api => api.PatchChatAsync(chatId, patch));
        var previous = get(chat);
        (string, System.Func<Chat, Chat>) shown = (chatId, c => with(c, value));
        // The change is recorded before it is shown. If State.Chats is replaced while the core is
        // asked, KeepPending applies it to the new list.
        pending.Add(shown);
        void Show(T v) {
            if (extra.TryGetValue(chatId, out var c)) extra[chatId] = with(c, v);
            if (state.Chats.Any(c => c.Id == chatId))
                state.Chats = ValueList.Of(state.Chats.Select(c => c.Id == chatId ? with(c, v) : c));
        }
        Show(value);
        var ok = await Attempt(api => api.PatchChatAsync(chatId, patch));
        // Removed whether the core accepted or refused; after this a fresh list is taken as it
        // comes.
        pending.Remove(shown);
        // Only back out if the chat still shows this value. A fresh list may have put
        // another one there while this was awaiting, and that is the one to keep.
        if (!ok && Chat(chatId) is { } c && EqualityComparer<T>.Default.Equals(get(c), value))
            Show(previous);
        return ok;
    }

    public async System.Threading.Tasks.Task<bool> DeleteAsync(string chatId, System.Action<string>? failed = null) {
        // Pictures pasted into the chat are discarded along with it.
        var pasted = new System.Collections.Generic.List<string>();
        // Attachment paths are gathered before the delete, while the chat can still be fetched. If
        // fetching fails, the messages held locally are used instead.
        bool ok = await Attempt(async api => {
            if (Pasted is not null) {
                try {
                    var chat = await api.GetChatAsync(chatId);
                    pasted.AddRange(chat.Messages.SelectMany(m => m.Attachments).Select(a => a.Path));
                } catch (Exception e) when (e is CoreException or System.OperationCanceledException) {
                    pasted.AddRange(Transcript(chatId)?.Messages.SelectMany(m => m.Attachments).Select(a => a.Path) ?? []);
                }
            }
            await api.DeleteChatAsync(chatId);
        }, failed);
        if (!ok) return false;
        // Draft attachments are read before Forget removes the draft.
        pasted.AddRange(drafts.GetValueOrDefault(chatId)?.Attachments ?? []);
        foreach (var path in pasted) Pasted?.Discard(path);
        Forget(chatId);
        if (nav.Current is Route.Chat current && current.Id == chatId)
            nav.Navigate(new Route.Home());
        return true;
    }

    private void Keep(Chat chat) {
        if (state.Chats.All(c => c.Id != chat.Id))
            extra[chat.Id] = chat with { Messages = System.Array.Empty<Message>() };
    }

    private async System.Threading.Tasks.Task<bool> Attempt(System.Func<CoreApi, System.Threading.Tasks.Task> body, System.Action<string>? failed = null) {
        try {
            await body(Api);
            return true;
        } catch (Exception e) when (e is CoreException or System.OperationCanceledException) {
            // A given callback takes the message in place of Alert.
            if (failed is not null) failed(ErrorTexts.For(e));
            else Alert = ErrorTexts.For(e);
            return false;
        }
    }

    public void ForgetMeetingChat(string meetingId) {
        // The chat is forgotten only if one was recorded for this meeting.
        if (meetingChats.Remove(meetingId, out var id)) Forget(id);
    }

    public Chat? MeetingChat(string meetingId)
        => state.Chats.FirstOrDefault(c => c.MeetingId == meetingId) ?? extra.Values.FirstOrDefault(c => c.MeetingId == meetingId);

    /// <summary>
    /// Loads the meeting's chat if it has not been, and returns it. `null` only if the question was
    /// left before the core answered: then there is no chat to open, and nothing to say.
    /// </summary>
    public async System.Threading.Tasks.Task<Chat?> OpenMeetingChatAsync(string meetingId, System.Func<bool> stillWanted) {
        var known = MeetingChat(meetingId);
        // A known meeting chat with a loaded transcript needs no request.
        if (known is not null && Transcript(known.Id) is { Loaded: true }) {
            meetingChats[meetingId] = known.Id;
            return known;
        }
        // The clock of a transcript already held for this chat is passed to Replace; with none it
        // is 0.
        var since = MeetingChat(meetingId) is { Id: var id } ? Transcript(id)?.Clock ?? 0 : 0;
        var chat = await Api.MeetingChatAsync(meetingId);
        // If the caller stopped waiting, nothing from the answer is stored.
        if (!stillWanted()) return null;
        if (state.Chats.All(c => c.Id != chat.Id))
            extra[chat.Id] = chat with { Messages = System.Array.Empty<Message>() };
        if (!transcripts.TryGetValue(chat.Id, out var t))
            transcripts[chat.Id] = t = new ChatTranscript();
        t.Replace(chat.Messages, since);
        t.Loaded = true;
        meetingChats[meetingId] = chat.Id;
        return chat;
    }
}
