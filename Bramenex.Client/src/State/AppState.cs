using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Bramenex.Client.Api;
using Bramenex.Client.Wire;

namespace Bramenex.Client.State;

/// <summary>The single source of truth for the UI.</summary>
/// <remarks>Every <c>core://event=</c> may arrive on one of the core's several request threads, so the only
/// writer is <see cref="Apply"/>, which is meant to run on the dispatcher.</remarks>
public sealed partial class AppState : ObservableObject
{
    /// <summary>
    /// A plain field, so Synced raises no PropertyChanged; follow Resynced instead.
    /// </summary>
    private bool synced;

    [ObservableProperty] private CorePhase phase;
    [ObservableProperty] private string troubleText = "";
    [ObservableProperty] private bool troubleRetrying;
    [ObservableProperty] private CoreApi? api;
    [ObservableProperty] private IReadOnlyList<Connection> connections = ValueList<Connection>.Empty;
    [ObservableProperty] private IReadOnlyList<Connector> connectors = ValueList<Connector>.Empty;
    /// <summary>
    /// BuiltinAgent is derived from Agents and is re-raised with it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(BuiltinAgent))] private IReadOnlyList<Agent> agents = ValueList<Agent>.Empty;
    /// <summary>
    /// ListedChats and ArchivedChats are derived from Chats, so replacing Chats must notify for them too.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ListedChats), nameof(ArchivedChats))] private IReadOnlyList<Chat> chats = ValueList<Chat>.Empty;
    [ObservableProperty] private IReadOnlyList<Routine> routines = ValueList<Routine>.Empty;
    [ObservableProperty] private IReadOnlyList<Skill> skills = ValueList<Skill>.Empty;
    [ObservableProperty] private SkillSync skillSync = new();
    [ObservableProperty] private IReadOnlyList<Meeting> meetings = ValueList<Meeting>.Empty;
    [ObservableProperty] private IReadOnlyList<MeetingTemplate> meetingTemplates = ValueList<MeetingTemplate>.Empty;
    [ObservableProperty] private MeetingSettings meetingSettings = new();
    [ObservableProperty] private Speech speech = new() { Status = SpeechStatus.Unavailable };
    [ObservableProperty] private string defaultModel = "";
    [ObservableProperty] private Team? team;
    [ObservableProperty] private Memory? memory;

    /// <summary>Call-id -> 0..1 for meetings whose model is still starting. A meeting leaves the dictionary
    /// when it moves to <c>listening</c> or <c>live</c>, so its absence alone never means progress.</summary>
    [ObservableProperty] private IReadOnlyDictionary<string, double> meetingProgress
        = new Dictionary<string, double>();

    public AppState(IUiDispatcher ui) => Ui = ui;

    public IUiDispatcher Ui { get; }

    /// <summary>Non-meeting chats, in display order (active block to archived, as the core sorts them). Waiting
    /// chats keep their place regardless of archived: archiving does not silence the needs-input badge, the
    /// core's event log does not archive, and hiding one here only leaves the user a second listing to check.
    /// Meetings get <see cref="MeetingsView"/>'s own treatment instead. One view for every surface: the main
    /// list and the pickers over it (move to, open meeting), which must offer what the list shows.</summary>
    public IEnumerable<Chat> ListedChats => Chats.Where(c => !c.IsMeetingChat && (!c.Archived || c.Waiting));

    /// <summary>The listing's archived block: non-meeting chats the core sorted past the divider, minus any
    /// waiting chat that sorted into it anyway (reply-to chats list innermost-first, and the divider is drawn
    /// above the first archived row, so a waiting chat with archived chats inside it lands here — it is not
    /// archived, and shows in the active block with its badge). Waiting chats never sort into the block on
    /// their own, so after the exclusion every row is archived and can take the "Unarchive"/"Delete" actions.
    /// The core sorts this block by last activity, like the active block.</summary>
    public IEnumerable<Chat> ArchivedChats => Chats.Where(c => !c.IsMeetingChat && c.Archived && !c.Waiting);

    /// <summary>The built-in agent, or null while none is listed. One definition for the create flow's seed and
    /// the settings drop-down; the chat header refers to agents by group, not by this row.</summary>
    public Agent? BuiltinAgent => Agents.FirstOrDefault(a => a.Builtin);

    /// <summary>False until the first full state snapshot since the last (re)connect.</summary>
    public bool Synced => synced;

    /// <summary>After a fresh state snapshot. Fires on the dispatcher, the first time in each connection, so one
    /// handler covers the initial connect and every later resync.</summary>
    public event EventHandler? Resynced;

    /// <summary>After every state snapshot, the first time included. For UI state that follows core state and
    /// is not tied to screen instances: the window restores to the tray only on a snapshot it didn't ask for
    /// (see <c>MainViewModel.Attach</c>).</summary>
    public event EventHandler? StateReceived;

    /// <summary>After each applied event, for chat messages that need turning into transcript entries. Fires on the
    /// dispatcher. The event is the same object the UI logs, so handlers must copy before mutating anything they save.</summary>
    public event EventHandler<CoreEvent>? ChatActivity;

    /// <summary>After each meeting-screen event, for the screen's transcript. Fires on the dispatcher, filtered
    /// by the caller against the meeting it is showing.</summary>
    public event EventHandler<MeetingLiveEvent>? MeetingLive;

    /// <summary>A connection attempt is starting, so send decisions are local until a snapshot arrives.</summary>
    public void BeginConnection()
        => synced = false;

    /// <summary>A connection attempt failed. <paramref name="retrying"/> orders an automatic retry (first
    /// launch, so the once-per-session tray notice waits out short races on every build) or settles for
    /// offering one.</summary>
    public void SetTrouble(Exception failure, bool retrying)
    {
        TroubleText = ErrorTexts.For(failure);
        TroubleRetrying = retrying;
        // Phase is assigned last, so observers of Phase already see the new text and retry flag.
        Phase = CorePhase.Trouble;
    }

    /// <summary>Applies one <c>core://event=</c>; no-op for variants the UI does not model.</summary>
    public void Apply(CoreEvent e)
    {
        // A snapshot rewrites every listed field. Memory and MeetingProgress are not in it and
        // keep their values across snapshots.
        if (e is StateEvent s)
        {
            var state = s.State;
            Set(Connections, state.Connections, v => Connections = v);
            Set(Connectors, state.Connectors, v => Connectors = v);
            Set(Agents, state.Agents, v => Agents = v);
            Set(Chats, state.Chats, v => Chats = v);
            Set(Routines, state.Routines, v => Routines = v);
            Set(Skills, state.Skills, v => Skills = v);
            Set(SkillSync, state.SkillSync, v => SkillSync = v);
            Set(Meetings, state.Meetings, v => Meetings = v);
            Set(MeetingTemplates, state.MeetingTemplates, v => MeetingTemplates = v);
            Set(MeetingSettings, state.MeetingSettings, v => MeetingSettings = v);
            Set(Speech, state.Speech, v => Speech = v);
            DefaultModel = state.DefaultModel;
            Set(Team, state.Team, v => Team = v);
            // Only the first snapshot after BeginConnection gets here. synced is set before Phase
            // and Resynced, so handlers of either already see Synced as true. Trouble is cleared
            // only here, so a later snapshot never resets it.
            if (!synced)
            {
                synced = true;
                Phase = CorePhase.Ready;
                TroubleText = "";
                TroubleRetrying = false;
                Resynced?.Invoke(this, EventArgs.Empty);
            }
            // Raised after Resynced, so a resync handler has run before any per-snapshot handler
            // on the first snapshot.
            StateReceived?.Invoke(this, EventArgs.Empty);
        }
        else if (e is MemoryEvent mem)
            Set(Memory, mem.Memory, v => Memory = v);
        else if (e is MeetingProgressEvent progress)
            MeetingProgress = new Dictionary<string, double>(MeetingProgress) { [progress.Id] = progress.Progress };
        else if (e is SpeechProgressEvent speechProgress && Speech.Status == SpeechStatus.Downloading)
            // Only mutate while the current status still refers to a download, so a late progress report
            // after the download ended is ignored.
            Speech = Speech with { Progress = speechProgress.Progress };
        else if (e is MeetingLiveEvent live)
            MeetingLive?.Invoke(this, live);
        else if (e is MessageEvent or DeltaEvent or ThinkingEvent or TurnEndEvent)
            ChatActivity?.Invoke(this, e);
    }

    private static void Set<T>(T current, T next, Action<T> assign)
    {
        // Assigning only on inequality keeps an unchanged snapshot field from raising
        // PropertyChanged, and from re-raising the computed properties hung off it. What counts as
        // equal is up to the type's default comparer.
        if (!EqualityComparer<T>.Default.Equals(current, next)) assign(next);
    }

    /// <summary>
    /// Calls to this method are compiled away in builds without DEBUG.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    private void AssertUi()
    {
        System.Diagnostics.Debug.Assert(Ui.CheckAccess(), "AppState mutated off the UI thread");
    }
}
