using System.Globalization;
using Bramenex.Client.Chats;
using Bramenex.Client.Platform;
using Bramenex.Client.Settings;
using Bramenex.Client.Wire;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Chats;

/// <summary>
/// The four menus in the Composer that change how the chat runs: Folder, the approval Mode, the
/// Connectors and the enabled skills. Folder, Connectors and Skills are disabled while the chat
/// runs or while a message is already being sent.
/// </summary>
public sealed partial class ComposerMenusViewModel : ObservableObject
{
    /// <summary>
    /// Counts are formatted with a fixed culture, whatever the thread's current culture is.
    /// </summary>
    private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");

    private readonly ChatContext ctx;
    private readonly ChatViewModel chat;
    private readonly ChatDraft draft;

    /// <summary>The recent folders that were last found to exist on disk.</summary>
    private IReadOnlyList<string> there = [];

    public ComposerMenusViewModel(ChatContext ctx, string chatId, bool meeting, ChatViewModel chat)
    {
        this.ctx = ctx;
        this.chat = chat;
        ChatId = chatId;
        IsMeetingChat = meeting;
        draft = ctx.Model.Draft(chatId);
        Folder = new ComposerMenu("Folder") { Opened = LookForRecentFolders };
        // This must come after Folder is assigned. Mode, Connectors and Skills are set by their
        // initializers, but Folder is only set in this constructor and would still be null before
        // it.
        All = [Folder, Mode, Connectors, Skills];
        // Menus are filled at once, but no recent folder shows until the Folder menu is first
        // opened, because there starts empty.
        Refresh();
    }

    public string ChatId { get; }
    public bool IsMeetingChat { get; }

    /// <summary>
    /// Which Folder the session works in. Opening the menu checks which of the recent ones
    /// still exist on disk, off the UI thread — on a network share an Exists call can take
    /// seconds.
    /// </summary>
    public ComposerMenu Folder { get; }
    public ComposerMenu Mode { get; } = new ComposerMenu("Mode");
    public ComposerMenu Connectors { get; } = new ComposerMenu("Connectors");
    public ComposerMenu Skills { get; } = new ComposerMenu("Skills");
    public IReadOnlyList<ComposerMenu> All { get; }
    private Chat? Chat => chat.Chat;
    private Agent? Agent => Chat is { } c
        ? ctx.State.Agents.FirstOrDefault(a => a.Id == c.AgentId)
        : null;
    private bool Shown => !IsMeetingChat && Chat is not null;

    /// <summary>While the chat is idle and nothing is queued to send.</summary>
    public bool Idle => !chat.Running && !draft.Sending;

    /// <summary>Whether the chat's model takes an effort level, as ChatRules.TakesEffort decides.</summary>
    public bool TakesEffort => Shown && ChatRules.TakesEffort(Chat?.Model ?? "", Agent, ctx.State.DefaultModel, ctx.State.Connections, ctx.Model.Models);

    private EffortLevel Level => EffortLevels.Of(Chat?.Effort);

    /// <summary>The title of the chosen effort level, or null when there is none to show.</summary>
    public string? EffortWord => TakesEffort && Level.Value.Length > 0 ? Level.Title : null;

    /// <summary>The label above the options on the button.</summary>
    public string EffortHeader => ChatTexts.Effort_Header;

    /// <summary>
    /// The effort menu is rebuilt by <see cref="Refresh"/> — one row per level, the chosen one
    /// checked — and replaced only when it differs from the rows already there.
    /// </summary>
    [ObservableProperty]
    public partial IReadOnlyList<MenuRow> EffortRows { get; private set; } = [];

    /// <summary>
    /// Concurrent runs are allowed, so the rows stay clickable while a change is being saved.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private Task ChooseEffort(string? level)
        => level is null || level == Level.Value ? Task.CompletedTask : ctx.Model.SetEffortAsync(ChatId, level);

    [RelayCommand]
    private async Task PickFolder()
    {
        if (ctx.Picker is not { } picker)
            return;
        var current = Chat?.Folder ?? "";
        // An empty folder is passed as null, so the picker gets no start folder. A cancelled or
        // empty pick changes nothing.
        var folder = await picker.PickFolderAsync(ChatTexts.Folder_PickTitle, current.Length > 0 ? current : null);
        if (folder is not null && folder.Length > 0)
            await ctx.SetFolderAsync(ChatId, folder);
    }

    [RelayCommand(AllowConcurrentExecutions = true)]
    private Task SetFolder(string? path)
        => path is null ? Task.CompletedTask : ctx.SetFolderAsync(ChatId, path);

    /// <summary>The trailing component of a path, the way Explorer shows a folder's name.</summary>
    internal static string FolderName(string path)
    {
        var trimmed = path.TrimEnd('\\', '/');
        var sep = trimmed.LastIndexOfAny(['\\', '/']);
        // Trailing separators are dropped before the search, so "C:\Work\Notes\" gives "Notes". A
        // path with no separator left, such as "C:\", comes back unchanged.
        return sep < 0 || sep == trimmed.Length - 1 ? path : trimmed[(sep + 1)..];
    }

    /// <summary>
    /// Asks the disk which of the recent folders still exist, then rebuilds the Folder menu
    /// with them.
    /// </summary>
    private async Task LookForRecentFolders()
    {
        var recent = ctx.RecentFolders;
        var exists = ctx.FolderExists;
        // The check runs on the thread pool because Exists can block for seconds on a network
        // share. The list and the predicate are read into locals first, so the background lambda
        // never touches ctx. The result replaces the whole list, and ShowFolder runs after the
        // await.
        there = await Task.Run(() => recent.Where(exists).ToList());
        ShowFolder();
    }

    private void ShowFolder()
    {
        var folder = Chat?.Folder ?? "";
        var title = folder.Length == 0 ? ChatTexts.Folder_Choose : FolderName(folder);
        var rows = new List<MenuRow>();
        if (ctx.Picker is not null)
            rows.Add(new MenuRow(MenuRowKind.Item, ChatTexts.Folder_ChooseMore, "", false, Idle)
            {
                Command = PickFolderCommand,
            });
        var recent = ctx.RecentFolders;
        // the current folder is already the button's title — repeating it as a row would be noise
        var others = recent.Where(f => f != folder && there.Contains(f)).ToList();
        if (others.Count > 0)
        {
            rows.Add(new MenuRow(MenuRowKind.Header, ChatTexts.Folder_Recent, "", false, true));
            rows.AddRange(others.Select(f => new MenuRow(MenuRowKind.Item, f, "", false, Idle) { Command = SetFolderCommand, Parameter = f }));
        }
        if (folder.Length > 0)
        {
            // The separator is added only when a row sits above it.
            if (rows.Count > 0)
                rows.Add(new MenuRow(MenuRowKind.Separator, "", "", false, true));
            // The empty-string parameter clears the folder. SetFolder only ignores null.
            rows.Add(new MenuRow(MenuRowKind.Item, ChatTexts.Folder_None, "", false, Idle) { Command = SetFolderCommand, Parameter = "" });
        }
        // The button stays visible whenever any other recent folder is known, even one not yet
        // checked on disk.
        Folder.IsVisible = Shown && (ctx.Picker is not null || folder.Length > 0 || recent.Any(f => f != folder));
        Folder.IsEnabled = Idle;
        Folder.Title = title;
        Folder.Active = false;
        Folder.Help = !Idle ? ChatTexts.Model_Later : folder.Length == 0 ? ChatTexts.Folder_Help : folder;
        Folder.Accessible = ChatTexts.Folder_Accessible + ": " + title;
        Folder.Show(rows);
    }

    [RelayCommand(AllowConcurrentExecutions = true)]
    private Task SetAuto(string? on)
        => on is not null && (on == "true") != (Chat?.Auto ?? false)
            ? ctx.Model.SetAutoAsync(ChatId, on == "true")
            : Task.CompletedTask;

    private void ShowMode()
    {
        var auto = Chat?.Auto ?? false;
        Mode.IsVisible = Shown;
        Mode.Icon = auto ? "ModeAuto" : "Mode";
        Mode.Title = auto ? ChatTexts.Mode_Auto : ChatTexts.Mode_Manual;
        Mode.Active = auto;
        Mode.Help = ChatTexts.Mode_Help;
        Mode.Accessible = auto ? ChatTexts.Mode_AccessibleAuto : ChatTexts.Mode_AccessibleManual;
        // Mode rows are always enabled, so unlike the other menus, approval can change while a
        // reply runs.
        Mode.Show([
            new MenuRow(MenuRowKind.Item, ChatTexts.Mode_Manual, ChatTexts.Mode_ManualDetail, !auto, true) { Command = SetAutoCommand, Parameter = "false" },
            new MenuRow(MenuRowKind.Item, ChatTexts.Mode_Auto, ChatTexts.Mode_AutoDetail, auto, true) { Command = SetAutoCommand, Parameter = "true" },
        ]);
    }

    [RelayCommand(AllowConcurrentExecutions = true)]
    private Task ToggleConnector(string? id)
        => id is not null && Chat is { } c
            ? ctx.Model.SetConnectorAsync(ChatId, id, !ctx.Model.ConnectorsInUse(c).Contains(id))
            : Task.CompletedTask;

    private void ShowConnectors()
    {
        var all = ctx.State.Connectors;
        var inUse = Chat is { } c ? ctx.Model.ConnectorsInUse(c) : [];
        // Blocked connectors are left out of the title and the Active state, even when the chat
        // still has them in use.
        var on = all.Where(x => !x.Blocked && inUse.Contains(x.Id)).ToList();
        var title = on.Count switch
        {
            0 => ChatTexts.Connectors_None,
            1 => on[0].Name,
            var n => string.Format(German, ChatTexts.Connectors_Count, n),
        };
        Connectors.IsVisible = Shown && all.Count > 0;
        Connectors.IsEnabled = Idle;
        Connectors.Title = title;
        Connectors.Active = on.Count > 0;
        Connectors.Help = Idle ? ChatTexts.Connectors_Help : ChatTexts.Model_Later;
        Connectors.Accessible = ChatTexts.Connectors_Accessible + ": " + title;
        // Blocked rows carry no Parameter, so the command gets null and ToggleConnector does
        // nothing.
        Connectors.Show([.. all.Select(x => x.Blocked
            ? new MenuRow(MenuRowKind.Item, x.Name, SettingsTexts.Connectors_Blocked, inUse.Contains(x.Id), true)
            {
                Inert = true,
                Command = ToggleConnectorCommand,
                Spoken = x.Name + ". " + SettingsTexts.Connectors_Blocked,
            }
            : new MenuRow(MenuRowKind.Item, x.Name, "", inUse.Contains(x.Id), Idle)
            {
                Command = ToggleConnectorCommand,
                Parameter = x.Id,
            })]);
    }

    /// <summary>The skill ids the chat enables on its own, beyond those of its agent.</summary>
    private List<string> OwnSkills => Chat is { } chat ? chat.Skills.Where(OwnSkill).ToList() : [];

    /// <summary>Whether a skill id is not already brought by the agent.</summary>
    private bool OwnSkill(string id) => Agent is not { } agent || !agent.Skills.Contains(id);

    [RelayCommand(AllowConcurrentExecutions = true)]
    private Task ToggleSkill(string? id)
    {
        if (id is null || Chat is null)
            return Task.CompletedTask;
        var own = OwnSkills;
        // When Remove finds the id, this is an uncheck. Otherwise it is an add, which is dropped
        // without a call once the chat's own skills reach MaxChatSkills. Skills from the agent
        // never count toward that cap.
        if (!own.Remove(id))
        {
            if (own.Count >= MaxChatSkills)
                return Task.CompletedTask;
            own.Add(id);
        }
        return ctx.Model.SetSkillsAsync(ChatId, own);
    }

    public const int MaxChatSkills = 2;

    private void ShowSkills()
    {
        var all = ctx.State.Skills;
        var fromAgent = Agent?.Skills ?? [];
        var own = OwnSkills;
        // The title counts agent skills too, so 3 from the agent plus 2 own shows 5, although the
        // cap is 2.
        var chosen = fromAgent.Count + own.Count;
        var rows = new List<MenuRow>();
        if (fromAgent.Count > 0)
        {
            rows.Add(new MenuRow(MenuRowKind.Header, ChatTexts.Skills_FromAgent, "", false, true));
            // Agent skills show checked and disabled with no command. They can't be removed from
            // this menu.
            rows.AddRange(fromAgent.Select(id => new MenuRow(MenuRowKind.Item, all.FirstOrDefault(s => s.Id == id)?.Title ?? ChatTexts.Skills_Missing, "", true, false)));
            rows.Add(new MenuRow(MenuRowKind.Header, ChatTexts.Skills_OnlyHere, "", false, true));
        }
        // what only this chat brings — can go away again
        rows.AddRange(own.Where(id => all.All(s => s.Id != id)).Select(id => new MenuRow(MenuRowKind.Item, ChatTexts.Skills_RemoveMissing, "", false, Idle) { Command = ToggleSkillCommand, Parameter = id }));
        // A row stays enabled when already checked, so it can always be unchecked, or while there
        // is room. With two own skills, every unchecked row is disabled.
        rows.AddRange(all.Where(s => !fromAgent.Contains(s.Id)).Select(s => new MenuRow(MenuRowKind.Item, s.Title, s.Description, own.Contains(s.Id), Idle && (own.Contains(s.Id) || own.Count < MaxChatSkills)) { Command = ToggleSkillCommand, Parameter = s.Id }));
        // A header at the bottom with nothing under it (the skills above belong to the agent)
        // is a heading with nothing beneath it, which reads like a half-finished edit.
        if (rows.Count > 0 && rows[^1].IsHeader)
            rows.RemoveAt(rows.Count - 1);
        // This stays visible when the chat lists skills no longer installed, so they can still be
        // removed.
        Skills.IsVisible = Shown && (all.Count > 0 || Chat?.Skills.Count > 0 || fromAgent.Count > 0);
        Skills.IsEnabled = Idle;
        Skills.Title = chosen == 0 ? ChatTexts.Skills_Title : string.Format(German, ChatTexts.Skills_Count, chosen);
        Skills.Active = chosen > 0;
        Skills.Help = Idle ? string.Format(German, ChatTexts.Skills_Help, MaxChatSkills) : ChatTexts.Model_Later;
        Skills.Accessible = $"{ChatTexts.Skills_Title}: {chosen}";
        Skills.Show(rows);
    }

    /// <summary>Rebuilds all four menus and the effort rows from the current chat, agent, connectors and skills.</summary>
    public void Refresh()
    {
        ShowFolder();
        ShowMode();
        ShowConnectors();
        ShowSkills();
        var choice = Level.Value;
        var idle = Idle;
        var rows = TakesEffort
            ? EffortLevels.All.Select(l => new MenuRow(MenuRowKind.Item, l.Title, l.Detail, l.Value == choice, idle) { Command = ChooseEffortCommand, Parameter = l.Value }).ToList()
            : [];
        // A new list is always a new reference. Comparing row by row with MenuRow's Equals avoids
        // raising a change on every refresh.
        if (!rows.SequenceEqual(EffortRows))
            EffortRows = rows;
        // These properties are computed and raise no change of their own, so Refresh announces
        // them.
        OnPropertyChanged(nameof(Idle));
        OnPropertyChanged(nameof(TakesEffort));
        OnPropertyChanged(nameof(EffortWord));
    }
}
