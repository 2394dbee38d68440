using System.ComponentModel;
using System.Windows.Input;

using Bramenex.Client.Chats;
using Bramenex.Client.Settings;
using Bramenex.Client.State;
using Bramenex.Client.ViewModels.Meetings;
using Bramenex.Client.Wire;

using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Chats;

/// <summary>
///   A connector this chat uses that its token expired out of. <see cref="Text"/> reads as a
///   decision: who, why, what to do, whose money/email.
/// </summary>
public sealed record ConnectorNotice(
    string Id,
    string Name,
    string Text,
    bool Waiting,
    bool Busy
) {
    public string ButtonText => Waiting ? SettingsTexts.Connectors_Reopen : SettingsTexts.Connectors_SignInAgain;

    // Carries the connector name: one of several notices in the same hint strip needs it.
    public string ButtonName => SettingsRules.ButtonName(ButtonText, Name);

    public bool Enabled => !Busy;
}

/// <summary>One of the suggestions under an empty chat's greeting: its button text and what it writes.</summary>
public sealed record StarterViewModel(string Title, ICommand Write);

/// <summary>
///   One open chat: its messages on the left, its files on the right when both fit on the screen.
/// </summary>
public sealed partial class ChatPageViewModel : PageViewModel, IChatShortcuts, IDisposable {
    private readonly ChatContext ctx;
    private readonly Watches watches = new();

    public ChatPageViewModel(ChatContext ctx, string chatId) {
        this.ctx = ctx;
        Id = chatId;
        Chat = new ChatViewModel(ctx, chatId, null);
        Preview = new PreviewViewModel(ctx, chatId);
        watches.On(ctx.State, property => {
            // Title, Subtitle, Greeting, AgentGone and the archive flags all derive from these
            // lists, so the empty name tells bindings that every property may have changed.
            if (property is nameof(AppState.Chats) or nameof(AppState.Agents) or nameof(AppState.Team))
                OnPropertyChanged(string.Empty);
            // Notices depend on the chat's agent and on connector state; Team does not affect
            // them.
            if (property is nameof(AppState.Chats) or nameof(AppState.Agents) or nameof(AppState.Connectors))
                RefreshNotices();
        });
        watches.On(ctx.Model, property => {
            if (property != nameof(ChatsModel.Alert)) return;
            OnPropertyChanged(nameof(Alert));
            // A dismissed (null) alert changes the binding but announces nothing.
            if (Alert is { } announced) ctx.Announcer.Announce(announced, urgent: true);
        });
        Starters = [
            new StarterViewModel(ChatTexts.Starter_Letter,
                new RelayCommand(() => Chat.Composer.Text = ChatTexts.Starter_LetterText)),
            new StarterViewModel(FileTexts.Starter_Summarise,
                new AsyncRelayCommand(async () => {
                    // Cancelling the file picker leaves the composer text untouched.
                    if (await Chat.Composer.AttachFiles())
                        Chat.Composer.Text = FileTexts.Starter_SummariseText;
                })),
            new StarterViewModel(ChatTexts.Starter_Improve,
                new RelayCommand(() => Chat.Composer.Text = ChatTexts.Starter_ImproveText + "\n\n")),
        ];
        watches.On(Chat, property => {
            if (property == nameof(ChatViewModel.IsEmpty)) OnPropertyChanged(nameof(ShowStarters));
        });
        watches.On(Chat.Composer, property => {
            // An empty property name means every property changed, so ShowStarters is re-read then
            // too.
            if (property is nameof(ComposerViewModel.Text) or nameof(ComposerViewModel.HasAttachments)
                    or "")
                OnPropertyChanged(nameof(ShowStarters));
        });
        // Builds the first notices before any state change arrives.
        RefreshNotices();
        _ = ctx.Model.RefreshModelsAsync();
    }

    /// <summary>
    /// Watches go first, so no handler runs against a disposed Chat or Preview.
    /// </summary>
    public void Dispose() {
        watches.Dispose();
        Preview.Dispose();
        Chat.Dispose();
    }

    /// <summary>The id the model routes this chat's messages by, and the row bindings look up by.</summary>
    public string Id { get; }

    /// <summary>This chat's messages, what is being typed into them, and what the assistant is doing.</summary>
    public ChatViewModel Chat { get; }

    /// <summary>The files this chat works with, whether the preview is open, and any preview already shown.</summary>
    public PreviewViewModel Preview { get; }

    // The body reports whether the preview fits beside the chat; the model keeps it (PreviewFits).
    public void Room(bool fits) => ctx.Model.PreviewFits = fits;

    // The chat is back on screen. Its file rows refresh, and the open preview re-reads its last file without
    // showing the loading state.
    public void Activated() {
        foreach (var row in Chat.Rows.OfType<FilesRowViewModel>())
            row.Refresh();
        if (Preview.IsOpen)
            Preview.Reload(again: false);
    }

    /// <summary>The chat's topic — the sidebar, the caption menu, but not this page's window title.</summary>
    public override string Title => ChatRules.Title(ctx.Model.Chat(Id));

    // The chat's agent, found in the agent list. Null while the chat isn't loaded (switching chats) or the agent
    // was deleted — that case says so instead of falling back to the built-in's copy, which would mislead.
    private Agent? Agent {
        get {
            var chat = ctx.Model.Chat(Id);
            // Null both while the chat isn't loaded and when no agent matches its AgentId.
            return chat == null ? null : ctx.State.Agents.FirstOrDefault(a => a.Id == chat.AgentId);
        }
    }

    /// <summary>The agent's name above a custom chat; empty for the built-in (the greeting says who that is).</summary>
    public string Subtitle => Agent is { Builtin: false } a ? a.Name : "";
    public bool HasSubtitle => Subtitle.Length > 0;
    public bool Builtin => Agent?.Builtin == true;
    /// <summary>What an empty chat greets with: the agent's name, or — on the built-in — the hour's greeting.</summary>
    public string Greeting => Agent is { } a
        ? a.Builtin ? HomePageViewModel.GreetingFor(ctx.Hour(), ctx.State.Team is { SignedIn: true } team ? team.Name : "") : a.Name
        : "";
    public string AgentDescription => Agent is { Builtin: false } a ? a.Description : "";
    public bool HasAgentDescription => AgentDescription.Length > 0;
    /// <summary>
    /// Only a loaded chat whose agent can't be found; an unloaded chat is not reported as gone.
    /// </summary>
    public bool AgentGone => Agent is null && ctx.Model.Chat(Id) != null;
    public string AgentGoneText => ChatTexts.Chat_AgentGone;

    // Connector notices: same rules as settings, scoped to THIS chat's connectors. Rebuilt whenever
    // Chats/Agents/Connectors change; the equality check skips the notification when nothing changed.
    private void RefreshNotices() {
        // With no Setup, or the chat not loaded, the list is empty and any shown notices are
        // cleared.
        var connectors = ctx.Setup is { } setup && ctx.Model.Chat(Id) is { } chat
            ? ChatRules.ConnectorsToSignIn(ctx.Model.ConnectorsInUse(chat), ctx.State.Connectors)
            : Array.Empty<Connector>();
        // A remembered failure is dropped once its connector leaves the list or its SignIn state
        // differs from the one it failed in. ToList copies the keys first, since the dictionary
        // can't change while enumerated.
        signInErrors.Keys
            .Where(id => !connectors.Any(c => c.Id == id && c.SignIn == signInErrors[id].Reason))
            .ToList()
            .ForEach(id => signInErrors.Remove(id));
        var rebuilt = connectors.Select(c => {
            // A failure text replaces the state line for as long as it is remembered.
            string? failure = signInErrors.TryGetValue(c.Id, out var error) ? error.Failure : null;
            return new ConnectorNotice(c.Id, c.Name,
                c.Name + ": " + (failure ?? SettingsRules.StateLine(c)),
                failure == null && c.SignIn == "waiting",
                signingIn.Contains(c.Id));
        }).ToArray();
        // Notices are records, so this compares them by value, Busy included.
        if (Notices.SequenceEqual(rebuilt)) return;
        // Announce only what appeared - a button going busy isn't news.
        foreach (var added in rebuilt.Where(n => Notices.All(o => o.Id != n.Id)))
            ctx.Announcer.Announce(added.Text, urgent: false);
        Notices = rebuilt;
        OnPropertyChanged(nameof(Notices));
    }

    /// <summary>The connectors, in other apps, that this chat's agent uses and that aren't signed in.</summary>
    public IReadOnlyList<ConnectorNotice> Notices { get; private set; } = Array.Empty<ConnectorNotice>();

    // Why each connector's last sign-in attempt failed — remembered so the notice explains, not just retries.
    private readonly Dictionary<string, (string? Reason, string Failure)> signInErrors = new();
    private readonly HashSet<string> signingIn = new();

    /// <summary>
    /// The task of the most recent sign-in, so it can be awaited; each SignIn replaces it.
    /// </summary>
    public Task SigningIn { get; private set; } = Task.CompletedTask;

    [RelayCommand]
    private void SignIn(ConnectorNotice notice) => SigningIn = StartSignIn(notice.Id);

    private async Task StartSignIn(string id) {
        // A second press while the same connector is still signing in is ignored, since Add
        // returns false.
        if (ctx.Setup is not { } setup || !signingIn.Add(id)) return;
        // A retry starts without the old failure, so the notice shows the state line meanwhile.
        signInErrors.Remove(id);
        RefreshNotices(); // notice flips to busy
        try {
            await setup.SignInConnectorAsync(id);
        }
        catch (Exception e) when (e is not OperationCanceledException) {
            // SignInConnectorAsync fails by throwing in whatever state it last set.
            if (ctx.State.Connectors.FirstOrDefault(c => c.Id == id) is { } connector)
                signInErrors[id] = (connector.SignIn, SettingsRules.SignInFailure(e));
        }
        // Reached after success, failure or cancellation; the busy flag clears either way.
        finally {
            signingIn.Remove(id);
            RefreshNotices(); // clears busy
        }
    }

    /// <summary>What went wrong with this chat: the alert the dialog shows, with its dismiss.</summary>
    public string? Alert => ctx.Model.Alert;
    public string MoreText => ChatTexts.Chat_More;
    public string RenameText => ChatTexts.Chat_Rename;
    public string DeleteText => ChatTexts.Chat_Delete;
    public string ArchiveText => ChatTexts.Chat_Archive;
    public string RestoreText => ChatTexts.Chat_Restore;
    /// <summary>Whether this chat is archived — Archive on a live chat, Restore on one already there.</summary>
    public bool IsArchived => ctx.Model.Chat(Id)?.Archived ?? false;
    public bool NotArchived => !IsArchived;

    // The suggestions under a new chat's greeting while its composer is empty: each one fills the composer
    // (the letter opener with its unnamed placeholder) or attaches files and drops the sentence in. A sent chat
    // takes none. The composer's CanSend is separate, and unchanged by them.
    /// <summary>The suggestions under an empty chat's greeting.</summary>
    public IReadOnlyList<StarterViewModel> Starters { get; }

    /// <summary>
    /// Starters show only on the built-in agent's empty chat, and vanish as soon as anything is
    /// typed or attached.
    /// </summary>
    public bool ShowStarters => Builtin && Chat.IsEmpty && Chat.Composer.Text.Length == 0
        && !Chat.Composer.HasAttachments;

    public bool AttachFiles() => Run(Chat.Composer.AttachCommand);
    public bool Stop() => Run(Chat.Composer.StopCommand);

    public bool ToggleAuto() {
        if (ctx.Model.Chat(Id) is not { } chat) return false;
        // The command takes the new setting as text: "false" when Auto is on, "true" when off.
        return Run(Chat.Composer.Menus.SetAutoCommand, chat.Auto ? "false" : "true");
    }

    /// <summary>
    /// Without a loaded chat the preview is not toggled and the shortcut reports unhandled.
    /// </summary>
    public bool TogglePreview() => ctx.Model.Chat(Id) != null && Run(Preview.ToggleCommand);

    /// <summary>
    /// Returns false when the command can't run, so the caller knows the shortcut did nothing.
    /// </summary>
    private static bool Run(ICommand command, object? parameter = null) {
        if (!command.CanExecute(parameter)) return false;
        command.Execute(parameter);
        return true;
    }

    [RelayCommand]
    private void DismissAlert() => ctx.Model.Alert = null;

    [RelayCommand]
    private Task Rename() => ctx.RenameAsync(Id);

    [RelayCommand]
    private Task Delete() => ctx.DeleteAsync(Id);

    [RelayCommand]
    private Task Archive() => ctx.ArchiveAsync(Id, on: true);

    [RelayCommand]
    private Task Restore() => ctx.ArchiveAsync(Id, on: false);
}
