using Bramenex.Client.Chats;
using Bramenex.Client.Navigation;
using Bramenex.Client.ViewModels.Meetings;
using Bramenex.Client.Wire;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Chats;

/// <summary>The composer: the text field, its strings, and the Send and stop commands.</summary>
/// <remarks>
/// It mirrors the chat model rather than deciding anything: it sends what people type, stops what they ask it
/// to stop, and reports how the composer is shaped right now. Which model is in use and how it is named is for
/// <see cref="ChatRules"/> to decide, and what the model menu offers beyond the list of models is for the menus.
/// </remarks>
public sealed partial class ComposerViewModel : ObservableObject, IDisposable
{
    readonly ChatContext ctx;
    readonly ChatViewModel chat;
    readonly ChatDraft draft;
    readonly Watches watches = new Watches();

    public ComposerViewModel(ChatContext ctx, string chatId, bool meeting, ChatViewModel chat)
    {
        this.ctx = ctx;
        this.chat = chat;
        ChatId = chatId;
        IsMeetingChat = meeting;
        // A chat's text is kept with the chat, never with the pane, so that it can also be cleared when the message is sent:
        // the same record the sending writes to, not a copy.
        draft = ctx.Model.Draft(chatId);
        Menus = new ComposerMenusViewModel(ctx, chatId, meeting, chat);
        // What the composer's menus offer depends on the registered connectors and skills, which can change while this page has it,
        // so the menus are rebuilt whenever either changes.
        watches.On(ctx.State, p =>
        {
            if (p is "Connectors" or "Skills") Menus.Refresh();
        });
        // The text and the attachments are the chat service's record of the composition in this chat: pasted or dragged in, sent, cleared
        // or picked up from a meeting, they change somewhere other than the control and have to reach either side, and they are also what
        // tells Send whether it may run, which is why both are reported whenever either changes.
        watches.On(draft, p =>
        {
            if (p == nameof(ChatDraft.Text)) OnPropertyChanged(nameof(Text));
            if (p == nameof(ChatDraft.Attachments))
            {
                OnPropertyChanged(nameof(Attachments));
                OnPropertyChanged(nameof(HasAttachments));
            }
            if (p == nameof(ChatDraft.Reading)) OnPropertyChanged(nameof(Disclaimer));
            // Starting or finishing a send decides whether the model may be changed, so the menus and what they say follow it.
            if (p == nameof(ChatDraft.Sending))
            {
                Menus.Refresh();
                OnPropertyChanged(nameof(CanChangeModel));
                OnPropertyChanged(nameof(ModelHelp));
            }
            // Raised for every draft property, not only the four above, because CanSend reads
            // Text, Attachments and Sending together.
            OnPropertyChanged(nameof(CanSend));
            SendCommand.NotifyCanExecuteChanged();
        });
    }

    /// <summary>Stops listening, so that finishing the chat leaves nothing holding it where reading it could never give the memory back.</summary>
    public void Dispose() => watches.Dispose();

    /// <summary>Which chat this composer is for.</summary>
    public string ChatId { get; }

    /// <summary>Whether it is this chat's meeting, which changes the placeholder and leaves out the model menu and attachments.</summary>
    public bool IsMeetingChat { get; }

    /// <summary>The composer's menus.</summary>
    public ComposerMenusViewModel Menus { get; }

    /// <summary>
    /// What has been composed, for as long as this chat lasts. Kept with the chat rather than with this view, because a
    /// composition has to survive moving between chats and opening Settings to be of any use.
    /// </summary>
    public string Text
    {
        get => draft.Text;
        set
        {
            // Writing an equal value back is skipped, so a binding that echoes the draft's own
            // text does not set the draft again.
            if (draft.Text == value) return;
            draft.Text = value;
        }
    }

    /// <summary>Whether the work can still be stopped, which is all the stop button waits on.</summary>
    public bool Stoppable => chat.Running || chat.Waiting;

    /// <summary>Whether the message may be sent, which is whether one is not already letting a reply come back and whether there is anything to send.</summary>
    public bool CanSend => !chat.Running && !draft.Sending && (Text.Trim().Length > 0 || draft.Attachments.Count > 0) && chat.Chat != null;

    /// <summary>What the field asks before there is anything in it, which depends on whether this is a meeting and on having said something yet.</summary>
    public string Placeholder =>
        chat.Waiting ? ChatTexts.Composer_Waiting
        : chat.Running ? ChatTexts.Composer_Running
        : IsMeetingChat && chat.IsEmpty ? ChatTexts.Composer_AskMeeting
        : chat.IsEmpty ? ChatTexts.Composer_Start
        : ChatTexts.Composer_Reply;

    /// <summary>The note under the field, or word that attachments are being read while they are.</summary>
    public string Disclaimer => draft.Reading ? FileTexts.Attach_Reading : ChatTexts.Composer_Disclaimer;

    public string SendText => ChatTexts.Composer_Send;
    public string StopText => ChatTexts.Composer_Stop;
    public string SendHelp => ChatTexts.Composer_SendHelp;
    public string StopHelp => ChatTexts.Composer_StopHelp;

    /// <summary>
    /// CanSend also reads chat.Running and chat.Chat, which this class does not watch; those
    /// changes reach the Send button only through Refresh.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanSend))]
    Task Send() => ctx.Model.SendAsync(ChatId);

    /// <summary>
    /// Stoppable depends only on the chat, so the stop button is asked again only when Refresh
    /// runs.
    /// </summary>
    [RelayCommand(CanExecute = nameof(Stoppable))]
    Task Stop() => ctx.Model.CancelAsync(ChatId, chat.Failed);

    // The model menu stands for the model and, where there is one, its effort. Which model is in use is ChatRules' rule, not this class's.

    string ModelInUse => ChatRules.ModelInUse(chat.Chat?.Model ?? "", Agent, ctx.State.DefaultModel, ctx.State.Connections);

    /// <summary>
    /// Null both where there is no chat and where no agent has the chat's AgentId.
    /// </summary>
    Wire.Agent? Agent => chat.Chat is { } c ? ctx.State.Agents.FirstOrDefault(a => a.Id == c.AgentId) : null;

    /// <summary>The model button's words: the model's name and, where there is one, its effort; or a prompt to choose one where there is none.</summary>
    public string ModelTitle => ModelInUse is { Length: > 0 } id ? Menus.EffortWord is not { } effort ? ChatRules.ModelName(id, ctx.Model.Models) : ChatRules.ModelName(id, ctx.Model.Models) + " · " + effort : ChatTexts.Model_Choose;

    /// <summary>Whether there is no model to work with, so that there is nothing to say which one is in use.</summary>
    public bool NoModel => ModelInUse.Length == 0;

    /// <summary>Whether the model menu is shown: never in a meeting, only in a chat, and only where there is something to choose or set up.</summary>
    public bool ShowModelMenu => !IsMeetingChat && chat.Chat != null && (NoModel || Menus.TakesEffort || ctx.Model.Models.Count > 1 || chat.Chat.Model.Length > 0);

    /// <summary>Whether the model is only named, because there is nothing in the menu to choose.</summary>
    public bool ShowModelName => !IsMeetingChat && chat.Chat != null && !ShowModelMenu;

    /// <summary>
    /// Raised again when the draft's Sending changes; anything else that moves Menus.Idle reaches
    /// the button only through Refresh.
    /// </summary>
    public bool CanChangeModel => Menus.Idle;

    /// <summary>
    /// Being busy outranks the effort hint, so a running send always explains why the menu is shut.
    /// </summary>
    public string ModelHelp => !Menus.Idle ? ChatTexts.Model_Later : Menus.TakesEffort ? ChatTexts.Model_EffortHelp : ChatTexts.Model_Help;

    public string ModelAccessible => Menus.TakesEffort ? ChatTexts.Model_EffortAccessible : ChatTexts.Model_Accessible;

    /// <summary>The screen reader's words for the same button: what it is for and which model is in use, without the hint's trailing words.</summary>
    public string ModelAccessibleName => ModelAccessible + ": " + ModelTitle;

    /// <summary>Whether the first item should be a button leading to Settings rather than a choice, which is only where there is no model at all.</summary>
    public bool OfferSetup => NoModel && ctx.Model.Models.Count == 0;

    public string SetupText => ChatTexts.Error_SetUpConnection;

    /// <summary>The menu's items, each already wired to the command that acts on it.</summary>
    /// <remarks>
    /// Where there is more than one connection, each model's detail starts with the name of the connection that
    /// offers it, followed by whether it is recommended and what it costs, said in words.
    /// </remarks>
    public IReadOnlyList<ModelChoice> ModelChoices
    {
        get
        {
            // With no model at all, the Settings button takes the place of every choice.
            if (OfferSetup) return [];
            var own = chat.Chat?.Model ?? "";
            // The model the chat would use with no choice of its own, which the first row, with id
            // "", stands for and which is checked while the chat's own model is "".
            var standard = ChatRules.ModelInUse("", Agent, ctx.State.DefaultModel, ctx.State.Connections);
            var rows = new List<ModelChoice>
            {
                new("", standard.Length == 0 ? ChatTexts.Model_Standard : string.Format(ChatTexts.Model_StandardNamed, ChatRules.ModelName(standard, ctx.Model.Models)), "", own == ""),
            };
            // A model chosen earlier, which the catalogue has since gone without, is still offered, named as unavailable rather than
            // quietly replaced.
            if (own.Length > 0 && ctx.Model.Models.All(m => m.Id != own)) rows.Add(new(own, string.Format(ChatTexts.Model_Unavailable, ChatRules.ModelName(own, ctx.Model.Models)), "", Checked: true));
            var connections = ctx.State.Connections;
            rows.AddRange(ctx.Model.Models.Select(m =>
            {
                // OfType drops the null left where the model is not recommended, and a null cost
                // word too, so the detail is never empty words joined by dots.
                var detail = new[] { m.Recommended ? ChatTexts.Model_Recommended : null, ChatRules.CostWord(m) }.OfType<string>().ToList();
                // The connection's name leads only where there are two or more connections and the
                // model's own one is found; otherwise it is left out.
                if (connections.Count > 1 && connections.FirstOrDefault(c => c.Id == m.ConnectionId) is { } which) detail.Insert(0, which.Name);
                return new ModelChoice(m.Id, m.Name, string.Join(" · ", detail), Checked: m.Id == own);
            }));
            // Every row, the standard and the unavailable one included, is given the same command.
            return rows.Select(c => c with { Choose = ChooseModelCommand }).ToList();
        }
    }

    /// <summary>
    /// Concurrent runs are allowed so that the menu stays enabled while a previous choice is still
    /// being saved; choosing the model already set, or null, sends nothing.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    Task ChooseModel(string id) => id == null || id == (chat.Chat?.Model ?? "") ? Task.CompletedTask : ctx.Model.SetModelAsync(ChatId, id);

    [RelayCommand]
    void SetUp() => ctx.Nav.Navigate(new Route.Settings(SettingsPane.Models));

    /// <summary>
    /// Rebuilds the menus and asks for all of the composer's words and enabled-ness again, including whether Send and Stop may run.
    /// </summary>
    public void Refresh()
    {
        Menus.Refresh();
        // An empty name tells bindings that every property may have changed; command enabled-ness
        // is not covered by it, hence the two lines that follow.
        OnPropertyChanged(string.Empty);
        SendCommand.NotifyCanExecuteChanged();
        StopCommand.NotifyCanExecuteChanged();
    }

    public bool CanAttach => !IsMeetingChat && chat.Chat != null;

    /// <summary>
    /// Each read builds new chips, all bound to the same remove command.
    /// </summary>
    public IReadOnlyList<AttachmentChipViewModel> Attachments => [.. draft.Attachments.Select(p => new AttachmentChipViewModel(p, RemoveAttachmentCommand))];
    public bool HasAttachments => draft.Attachments.Count > 0;

    public string AttachText => FileTexts.Attach;
    public string AttachHelp => FileTexts.Attach_Help;
    public string DropText => FileTexts.Attach_Drop;

    [RelayCommand]
    Task Attach() => AttachFiles();

    /// <summary>
    /// Asks for files to attach and adds those that exist; returns whether the attachments changed.
    /// </summary>
    public async Task<bool> AttachFiles()
    {
        if (!CanAttach) return false;
        var results = await ctx.Files.Picker.OpenFilesAsync(FileTexts.Attach);
        return await AddFiles(results);
    }

    /// <summary>
    /// Adds to the attachments those of the given files that are named by a full path and exist on this computer right now:
    /// what is pasted, dragged or picked may name anything, and only files that really are there are attached.
    /// </summary>
    public async Task<bool> AddFiles(IEnumerable<string> paths)
    {
        if (!CanAttach) return false;
        // Relative paths are dropped before anything touches the disk.
        var asked = paths.Where(Path.IsPathFullyQualified).ToList();
        // The existence checks run on the thread pool, so the UI thread does not wait on the disk.
        var there = await Task.Run(() => asked.Where(p => FileChecks.Read(p, []).There).ToList());
        return Add(there);
    }

    bool Add(IEnumerable<string> files)
    {
        // Checked again because AttachFiles and AddFiles await before getting here, and chat.Chat
        // may have changed meanwhile.
        if (!CanAttach) return false;
        var list = FileRules.Add(draft.Attachments, files);
        // FileRules.Add hands back the very same list when nothing was added; that is how "no
        // change" is told, and a new list is assigned otherwise so the draft reports it.
        if (ReferenceEquals(list, draft.Attachments)) return false;
        draft.Attachments = list;
        return true;
    }

    /// <summary>Writes an image taken from the clipboard to a file and hands it to the chat as an attachment, or refuses to where nothing may be attached or nothing was saved.</summary>
    public bool AddPastedImage(ReadOnlySpan<byte> png)
    {
        if (!CanAttach) return false;
        // False where there is no pasted-image store, where it saved nothing, or where the saved
        // file added nothing.
        return ctx.Model.Pasted?.Save(png) is { } path && Add([path]);
    }

    [RelayCommand]
    void RemoveAttachment(string path)
    {
        if (path == null) return;
        // A new list is assigned rather than the old one changed, so the draft reports the change;
        // every entry equal to the path goes.
        draft.Attachments = draft.Attachments.Where(p => p != path).ToList();
        ctx.Model.Pasted?.Discard(path);
    }
}
