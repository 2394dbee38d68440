using Bramenex.Client.Navigation;
using Bramenex.Client.Platform;
using Bramenex.Client.Settings;
using Bramenex.Client.State;
using Bramenex.Client.ViewModels.Settings;
using Bramenex.Client.Wire;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Bramenex.Client.ViewModels;

/// <summary>What the chat shortcuts call. The shell only decides when it's safe to call.</summary>
public interface IChatShortcuts
{
    bool AttachFiles();
    bool ToggleAuto();
    bool TogglePreview();
    bool Stop();
}

/// <summary>
/// The window's one model. The main arm (sidebar + the page) lives behind
/// <see cref="IsMain"/>; the welcome shows while setup is still welcoming.
/// What stays here is the shell's own world — the sidebar, the page, navigation,
/// the trouble screen.
/// </summary>
public sealed partial class ShellViewModel : ObservableObject, IDisposable
{
    private readonly AppState state;
    private readonly INavigator nav;
    private readonly Func<int> hourNow;
    private readonly Func<Route, PageViewModel?> pages;
    private readonly SetupModel? setup;
    public LiveAnnouncer Announcer { get; init; } = new();

    public IChatActions? ChatActions { get; init; }

    /// <summary>Backend settings for the sidebar's remembered state. Optional.</summary>
    public IAppSettings? Settings { get; init; }

    /// <summary>Chats whose engine is running without waiting — the spinner in the sidebar.</summary>
    public IReadOnlySet<string> RunningChats { get; private set; } = new HashSet<string>();

    public ShellViewModel(AppState state, INavigator nav, ICoreControl core, IAppLifetime lifetime, Func<int>? hourNow = null, Func<Route, PageViewModel?>? pages = null, SetupModel? setup = null)
    {
        this.state = state;
        this.nav = nav;
        // The default is the local clock hour (0–23), which feeds the Home greeting.
        this.hourNow = hourNow ?? (() => System.DateTime.Now.Hour);
        this.pages = pages ?? (_ => null);
        // Core and lifetime are always given; only the clock and the page
        // construction seam default.
        RetryCommand = new RelayCommand(core.RetryNow);
        QuitCommand = new RelayCommand(lifetime.Quit);
        // The array's order is the sidebar's order.
        Sections = new[] { new NavEntry(Texts.Nav_NewChat, new Route.NewChat(), "NewChat"), new NavEntry(Texts.Nav_Agents, new Route.Agents(), "Agents"), new NavEntry(Texts.Nav_Meetings, new Route.Meetings(), "Meetings"), new NavEntry(Texts.Nav_Routines, new Route.Routines(), "Routines") };
        SettingsEntry = new NavEntry(Texts.Nav_Settings, new Route.Settings(SettingsPane.General), "Settings");
        Chats = ChatEntries();
        Archived = ArchivedEntries();
        Page = PageFor(nav.Current);
        Select(EntryFor(nav.Current));
        // The handlers subscribe after the first build, so the initial lists and page come from
        // the constructor. Dispose detaches all three.
        state.PropertyChanged += OnStateChanged;
        nav.PropertyChanged += OnNavigated;
        this.setup = setup;
        if (setup != null)
        {
            setup.PropertyChanged += OnSetupChanged;
        }
    }

    public void Dispose()
    {
        state.PropertyChanged -= OnStateChanged;
        nav.PropertyChanged -= OnNavigated;
        if (setup != null)
        {
            setup.PropertyChanged -= OnSetupChanged;
        }
        (Page as IDisposable)?.Dispose();
    }

    public IRelayCommand RetryCommand { get; }
    public IRelayCommand QuitCommand { get; }

    public bool IsStarting => state.Phase == CorePhase.Starting;
    public bool IsReady => state.Phase == CorePhase.Ready;
    public bool IsTrouble => state.Phase == CorePhase.Trouble;
    /// <summary>The welcome owns the window while setup is welcoming.</summary>
    public bool IsWelcoming => setup?.IsWelcoming ?? false;
    public WelcomeViewModel? Welcome => setup?.Welcome;
    /// <summary>
    /// IsMain depends on both the core phase and setup. That's why both the state handler and the
    /// setup handler raise it.
    /// </summary>
    public bool IsMain => IsReady && !IsWelcoming;

    /// <summary>
    /// The trouble line — which phase failed and why. Empty otherwise.
    /// </summary>
    public string TroubleText => state.TroubleText;

    /// <summary>
    /// True while an automatic retry is pending or running — the trouble view shows a
    /// waiting line instead of the failure line (Retry-now still works).
    /// </summary>
    public bool TroubleRetrying => state.TroubleRetrying;

    public string StartingText => Texts.Starting;
    public string TroubleTitle => Texts.Trouble_Title;
    public string TroubleRetryingText => Texts.Trouble_Retrying;
    public string RetryText => Texts.Trouble_Retry;
    public string QuitText => Texts.Trouble_Quit;

    /// <summary>The sidebar's chat-list header.</summary>
    public string ChatsHeader => Texts.Nav_Chats;
    /// <summary>The empty line in the sidebar before any chat exists.</summary>
    public string NoChatsText => Texts.Nav_NoChats;

    /// <summary>The sidebar's pinned sections — the links into the other destinations.</summary>
    public IReadOnlyList<NavEntry> Sections { get; }

    /// <summary>Settings, the sidebar's bottom entry.</summary>
    public NavEntry SettingsEntry { get; }

    /// <summary>Identity shown under Settings.</summary>
    public string SettingsLine => SettingsRules.TeamLine(state.Team);

    /// <summary>True while work is blocked on a connector sign-in.</summary>
    public bool NeedsAttention => Bramenex.Client.Settings.SettingsRules.NeedsAttention(state.Team, state.Connectors);

    public string AttentionText => Texts.Nav_NeedsAttention;

    /// <summary>The sidebar's chats, newest first — from the wire's list op.</summary>
    public IReadOnlyList<NavEntry> Chats { get; private set; }
    public bool HasChats => Chats.Count > 0;
    /// <summary>The chats with no agent — the flat Chats section.</summary>
    public IReadOnlyList<NavEntry> PlainChats => Chats.Where(c => c.AgentId.Length == 0).ToList();
    /// <summary>The agent chats, grouped by agent — one expandable section each — in the wire's order (first chat's agent first).</summary>
    public IReadOnlyList<IGrouping<string, NavEntry>> AgentChats => Chats.Where(c => c.AgentId.Length > 0).GroupBy(c => c.AgentId).ToList();

    /// <summary>Whether an agent's sidebar chats are shown. Stored negative — open by default.</summary>
    public bool AgentExpanded(string agentId) => !CollapsedAgents.Contains(agentId);

    /// <summary>Set from the chevron, remembered through the backend.</summary>
    public void SetAgentExpanded(string agentId, bool open)
    {
        var collapsed = CollapsedAgents;
        // Remove and Add return false when the set is unchanged. Nothing is written then.
        if (!(open ? collapsed.Remove(agentId) : collapsed.Add(agentId))) return;
        // The ids are sorted so the stored text doesn't depend on click order. Collapsing "b" and
        // then "a" stores "a\nb".
        Settings?.Set(CollapsedAgentsKey, string.Join('\n', collapsed.Order()));
    }

    /// <summary>
    /// This set is rebuilt from settings on every read. Changing it persists nothing until Set is
    /// called.
    /// </summary>
    private HashSet<string> CollapsedAgents
    {
        get
        {
            var ids = new HashSet<string>();
            // A missing or empty setting yields an empty set, which means every agent is expanded.
            // RemoveEmptyEntries drops blank lines.
            foreach (var id in (Settings?.Get(CollapsedAgentsKey) ?? "").Split('\n', System.StringSplitOptions.RemoveEmptyEntries)) ids.Add(id);
            return ids;
        }
    }

    /// <summary>The archive — a collapsed row under the sidebar's chats, expanding in place.</summary>
    public IReadOnlyList<NavEntry> Archived { get; private set; }
    public bool HasArchived => Archived.Count > 0;
    public string ArchiveHeader => ChatTexts.Chat_ArchiveHeader;

    /// <summary>Expanded or collapsed. Remembered as the whole app's last choice, not per chat.</summary>
    private bool? archiveExpanded;

    public bool ArchiveExpanded
    {
        // Settings are read once and then cached. A missing value, or anything other than "true",
        // means collapsed.
        get => archiveExpanded ??= Settings?.Get(ArchiveExpandedKey) == "true";
        set
        {
            // Reading the getter loads the cached value first, so a first set that repeats the
            // stored value writes nothing.
            if (ArchiveExpanded == value) return;
            archiveExpanded = value;
            Settings?.Set(ArchiveExpandedKey, value ? "true" : "false");
            OnPropertyChanged(nameof(ArchiveExpanded));
        }
    }

    public const string CollapsedAgentsKey = "collapsedAgents";
    public const string ArchiveExpandedKey = "archiveExpanded";

    /// <summary>The page for the current route.</summary>
    [ObservableProperty] public partial PageViewModel? Page { get; private set; }

    /// <summary>The highlighted sidebar entry, if the current route has one.</summary>
    [ObservableProperty] public partial NavEntry? Selected { get; set; }

    /// <summary>
    /// Runs a shortcut if it applies here — true when it did, so the view can
    /// swallow the key.
    /// </summary>
    public bool Run(ShellShortcut shortcut)
    {
        // Shortcuts apply only in the main arm. During welcome, starting or trouble they return
        // false, so the key isn't swallowed.
        if (!IsMain) return false;
        if (shortcut == ShellShortcut.NewChat)
        {
            // The key shows the New Chat page, not a send — so it's live wherever Main
            // is up; it's greyed only while there are no connections.
            if (state.Connections.Count == 0) return false;
            LeaveFor(new Route.NewChat());
            return true;
        }
        // A page without chat shortcuts returns false and the key passes through.
        if (Page is not IChatShortcuts page) return false;
        return shortcut switch
        {
            ShellShortcut.AttachFiles => page.AttachFiles(),
            ShellShortcut.ToggleAuto => page.ToggleAuto(),
            ShellShortcut.TogglePreview => page.TogglePreview(),
            ShellShortcut.Stop => page.Stop(),
            _ => false,
        };
    }

    /// <summary>
    /// The result is discarded. A declined leave is already handled inside OpenAsync.
    /// </summary>
    private Task LeaveFor(Route route) => OpenAsync(route);

    /// <summary>Leaves for a route, unless the page guards a draft and the user keeps it.</summary>
    public async Task<bool> OpenAsync(Route route)
    {
        // Opening the route already shown skips the draft guard, so clicking the current entry
        // never prompts.
        if (nav.Current == route) return true;
        if (Page is ILeaveGuard guard && !await guard.MayLeaveAsync())
        {
            // By now the sidebar has already highlighted the clicked entry. This moves the
            // highlight back to the route that stays open, without navigating.
            Select(EntryFor(nav.Current));
            return false;
        }
        nav.Navigate(route);
        return true;
    }

    private void OnNavigated(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(INavigator.Current)) return;
        Page = PageFor(nav.Current);
        Select(EntryFor(nav.Current));
    }

    private void OnStateChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(AppState.Phase):
                OnPropertyChanged(nameof(IsStarting));
                OnPropertyChanged(nameof(IsReady));
                OnPropertyChanged(nameof(IsTrouble));
                OnPropertyChanged(nameof(IsMain));
                break;
            case nameof(AppState.TroubleText):
                OnPropertyChanged(nameof(TroubleText));
                // The screen-reader channel: a trouble announcement's one path — here,
                // where the trouble line lives.
                if (TroubleText.Length > 0) Announcer.Announce($"{TroubleTitle}. {TroubleText}", true);
                break;
            case nameof(AppState.TroubleRetrying):
                OnPropertyChanged(nameof(TroubleRetrying));
                break;
            // This is a plain string, not nameof, so renaming AppState's property silently stops
            // these updates.
            case "Team":
                OnPropertyChanged(nameof(SettingsLine));
                OnPropertyChanged(nameof(NeedsAttention));
                break;
            case nameof(AppState.Connectors):
                OnPropertyChanged(nameof(NeedsAttention));
                break;
            case nameof(AppState.Agents):
                // A rename of a chat's own agent changes its section header's title —
                // `Chats` rebuilds off the same change.
                if (ShowChats()) Select(EntryFor(nav.Current));
                break;
            case nameof(AppState.ListedChats):
                var before = Chats.Concat(Archived).ToList();
                ShowChats();
                // The chat counts as deleted only if it was listed before this change and is now
                // in neither list. A chat opened before it was ever listed keeps its placeholder
                // below.
                if (nav.Current is Route.Chat open && before.Any(b => b.Route == open) && Chats.Concat(Archived).All(n => n.Route != open))
                {
                    // The opened chat left the sidebar — it was deleted; go home.
                    nav.Navigate(new Route.Home());
                    // Navigate raises OnNavigated, which rebuilds the page and the selection. The
                    // selection below would be redundant.
                    break;
                }
                Select(EntryFor(nav.Current));
                // A chat opened before it was listed got a placeholder page; build
                // its real page now that it is.
                if (nav.Current is Route.Chat && Page is PlaceholderPageViewModel)
                {
                    Page = PageFor(nav.Current);
                }
                break;
        }
    }

    private void OnSetupChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is not (nameof(SetupModel.Welcome) or nameof(SetupModel.IsWelcoming))) return;
        OnPropertyChanged(nameof(Welcome));
        OnPropertyChanged(nameof(IsWelcoming));
        OnPropertyChanged(nameof(IsMain));
    }

    /// <summary>Selects an entry without triggering its navigation.</summary>
    private void Select(NavEntry? entry)
    {
        // The flag tells OnSelectedChanged that this change comes from code, so it doesn't
        // navigate again. The finally clears it even if a Selected handler throws; a flag left set
        // would stop every later sidebar click.
        selecting = true;
        try { Selected = entry; }
        finally { selecting = false; }
    }

    /// <summary>Rebuilds the chat list (live and archived); true when either changed.</summary>
    private bool ShowChats()
    {
        var chats = ChatEntries();
        var archived = ArchivedEntries();
        // Liveness: running, not waiting — the list's dot and the spinner in every
        // row read it.
        var running = state.ListedChats.Concat(state.ArchivedChats).Where(c => c.Running && !c.Waiting).Select(c => c.Id).ToHashSet();
        // RunningChats is replaced, never mutated. Its change is reported even when the lists are
        // equal, but it doesn't affect the return value.
        var runningChanged = !running.SetEquals(RunningChats);
        if (runningChanged) RunningChats = running;
        // Entries are compared element by element using NavEntry's equality. Equal lists keep the
        // old instances and raise no events.
        var changed = !chats.SequenceEqual(Chats) || !archived.SequenceEqual(Archived);
        if (changed)
        {
            Chats = chats;
            Archived = archived;
            OnPropertyChanged(nameof(Archived));
            OnPropertyChanged(nameof(HasArchived));
            OnPropertyChanged(nameof(HasChats));
            OnPropertyChanged(nameof(Chats));
        }
        if (runningChanged) OnPropertyChanged(nameof(RunningChats));
        return changed;
    }

    /// <summary>Liveness for a sidebar row — running and not waiting (the detail-row rule).</summary>
    public bool IsRunning(NavEntry entry) => entry.Route is Route.Chat c && RunningChats.Contains(c.Id);

    private List<NavEntry> ChatEntries()
        => state.ListedChats.Select(c => Entry(c, inArchive: false)).ToList();

    private List<NavEntry> ArchivedEntries()
        => state.ArchivedChats.Select(c => Entry(c, inArchive: true)).ToList();

    private NavEntry Entry(Chat c, bool inArchive)
    {
        // Builtin agents are ignored. Their chats get no agent name and fall into the plain Chats
        // section.
        var known = state.Agents.FirstOrDefault(a => a.Id == c.AgentId && !a.Builtin);
        // The session's stored title, else New chat.
        var title = c.Title.Length == 0 ? Texts.Nav_NewChat : c.Title;
        // A waiting question or a routine qualifies the row; otherwise the chat's own
        // agent does.
        var help = c.Waiting
            ? ChatTexts.Chat_WaitingHelp
            : c.RoutineId.Length > 0 ? ChatTexts.Chat_RoutineHelp : known?.Name ?? "";
        // The section key: archived rows and chats without their own agent carry "",
        // so they stay out of the agent sections.
        return new NavEntry(title, new Route.Chat(c.Id), c.Waiting ? "Waiting" : c.RoutineId.Length > 0 ? "Routine" : "Chat", help, c.Archived, inArchive, inArchive ? "" : known?.Id ?? "", inArchive ? "" : known?.Name ?? "");
    }

    private NavEntry? EntryFor(Route route)
    {
        // Every meeting opens the one Meetings entry.
        var entry = Sections.FirstOrDefault(s => s.Route == (route is Route.Meeting ? new Route.Meetings() : route))
            ?? Chats.FirstOrDefault(c => c.Route == route)
            ?? Archived.FirstOrDefault(c => c.Route == route);
        // A Settings route that matches no entry, whatever its pane, still highlights the bottom
        // Settings entry.
        if (entry == null && route is Route.Settings) entry = SettingsEntry;
        return entry;
    }

    private PageViewModel? PageFor(Route route)
    {
        // The injected factory wins. Returning null falls back to the built-in pages below.
        var page = pages(route);
        if (page != null) return page;
        return route switch {
                // Home mounts its own page, whose Goto opens New chat.
                Route.Home => new HomePageViewModel(HomePageViewModel.GreetingFor(hourNow(), state.Team?.Name ?? ""), () => nav.Navigate(new Route.NewChat())),
                Route.Chat c => new PlaceholderPageViewModel(Chats.Concat(Archived).FirstOrDefault(e => e.Route == c)?.Title ?? Texts.Nav_NewChat),
                // Real titles for the other pages too, not "Placeholder".
                Route.Meeting m => new PlaceholderPageViewModel(state.Meetings.FirstOrDefault(x => x.Id == m.Id)?.Title ?? Texts.Nav_Meetings),
                Route.Settings => new PlaceholderPageViewModel(Texts.Nav_Settings),
                _ => new PlaceholderPageViewModel(EntryFor(route)?.Title ?? "Bramenex"),
            };
    }

    private bool selecting;

    /// <summary>
    /// The shell owns its pages. Each page is disposed as soon as it is replaced, and Dispose
    /// handles the last one.
    /// </summary>
    partial void OnPageChanged(PageViewModel? oldValue, PageViewModel? newValue)
        => (oldValue as IDisposable)?.Dispose();

    partial void OnSelectedChanged(NavEntry? value)
    {
        // Null comes from routes without a sidebar entry, such as Home. Only a user's pick reaches
        // LeaveFor, so it goes through the leave guard.
        if (selecting || value == null) return;
        LeaveFor(value.Route);
    }
}
