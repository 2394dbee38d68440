using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Bramenex.Client.Api;
using Bramenex.Client.Audio;
using Bramenex.Client.Navigation;
using Bramenex.Client.Platform;
using Bramenex.Client.State;
using Bramenex.Client.Wire;
using Bramenex.Client.Wire.Bodies;

namespace Bramenex.Client.Meetings;

/// <summary>The Meetings section's state: the open meeting's detail, the running recording and its live panel, the
/// switch that keeps the machine awake while any of it is working, and the notices the last attempts left.</summary>
/// <remarks>The list is on <see cref="State"/> already and the navigator says which meeting is open, so every view reads those.
/// What is held here is only what lives beyond one view.</remarks>
public sealed partial class MeetingsModel : ObservableObject, IDisposable
{
    /// <summary>The key the picked microphone is kept under; nothing else changes it.</summary>
    public const string MicrophoneKey = "meetingMicrophone";

    /// <summary>The level below which a recording is playing into silence — read over the bar the recording has gone.</summary>
    public const float SilentLevel = 0.1f;
    /// <summary>How long, in seconds, the loudest reading must stay below <see cref="SilentLevel"/> before the warning shows.</summary>
    public const double SilentAfter = 5;

    /// <summary>The key the last state of the live panel is kept under — the same choice holds for the next one.</summary>
    public const string LiveHiddenKey = "meetingLiveHidden";

    private readonly AppState state;
    private readonly INavigator nav;
    private readonly IRecorder recorder;
    private readonly IAudioDevices devices;
    private readonly IAppSettings settings;
    private readonly ISleepGuard sleep;
    /// <summary>The local directory meetings live in — each recording is saved in its meeting's folder there.</summary>
    private readonly string meetingsDir;

    /// <summary>The loudest reading during the running recording, for the silence warning.</summary>
    private float loudest;
    /// <summary>Whether the switch is currently held — only to release once, without reading the machine's own report.</summary>
    private bool awake;
    /// <summary>Whether the level bar is in use for a previewing microphone rather than filling with a recording.</summary>
    private bool previewing;
    /// <summary>Which preview's callbacks are still listened to — see <see cref="Preview"/>.</summary>
    private int previews;
    /// <summary>Whether the running recording has been told the live ending — see <see cref="OnLive"/>.</summary>
    private bool liveEnded;
    /// <summary>The meetings as they last stood, for telling what the open one lost.</summary>
    private IReadOnlyList<Meeting> known;
    /// <summary>
    /// The tail of the live-call queue. Each queued call waits on the one before it, so a start and
    /// the delete after it reach the core in the order they were queued.
    /// </summary>
    private Task liveChain = Task.CompletedTask;

    /// <summary>The last stored state of each meeting.</summary>
    public IReadOnlyDictionary<string, string> Notices
    {
        get;
        private set => SetProperty(ref field, value);
    } = new Dictionary<string, string>();

    /// <summary>The levels the open recording is measuring — empty while none is running or anything else is.</summary>
    public LevelTrace Trace
    {
        get;
        private set => SetProperty(ref field, value);
    } = LevelTrace.Empty;

    /// <summary>The elapsed length of the running recording, in seconds.</summary>
    public double Seconds
    {
        get;
        private set => SetProperty(ref field, value);
    }

    /// <summary>The live panel of the running recording, while it speaks and has not been told to go — or <c>null</c>
    /// when there is none to show.</summary>
    public LivePreview Live
    {
        get;
        private set => SetProperty(ref field, value);
    }

    /// <summary>Whether the running recording has gone quiet for <see cref="SilentAfter"/> seconds.</summary>
    public bool Silent
    {
        get;
        private set => SetProperty(ref field, value);
    }

    /// <summary>Whether the microphone has said no — the Settings link is shown instead of the retry.</summary>
    public bool Denied
    {
        get;
        private set => SetProperty(ref field, value);
    }

    /// <summary>The line a failed delete or check left.</summary>
    public string Alert
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>The last meeting load, for the callers that must wait until the detail has arrived.</summary>
    public Task Loading { get; private set; } = Task.CompletedTask;

    public MeetingsModel(AppState state, INavigator nav, IRecorder recorder, IAudioDevices devices, IAppSettings settings, ISleepGuard sleep, string meetingsDir)
    {
        this.state = state;
        this.nav = nav;
        this.recorder = recorder;
        this.devices = devices;
        this.settings = settings;
        this.sleep = sleep;
        this.meetingsDir = meetingsDir;
        // Named methods rather than lambdas, so that Dispose can take each handler off again.
        recorder.Progress += OnProgress;
        recorder.Interrupted += OnInterrupted;
        recorder.Level += OnLevel;
        state.PropertyChanged += OnStateChanged;
        state.Resynced += OnResynced;
        state.MeetingLive += OnLive;
        nav.PropertyChanged += OnNavigated;
        // Seeded with the list as it stands, so the first change can already tell that the open
        // meeting was removed.
        known = state.Meetings;
        // A meeting already on the route when the model is built is opened and loaded, just as a
        // navigation to it would be.
        OnNavigated(null, new PropertyChangedEventArgs(nameof(INavigator.Current)));
    }

    public void Dispose()
    {
        recorder.Progress -= OnProgress;
        recorder.Interrupted -= OnInterrupted;
        recorder.Level -= OnLevel;
        state.PropertyChanged -= OnStateChanged;
        state.Resynced -= OnResynced;
        state.MeetingLive -= OnLive;
        nav.PropertyChanged -= OnNavigated;
    }

    /// <summary>The app's state — the list lives there.</summary>
    public AppState State => state;

    /// <summary>The id of the meeting on screen, or <c>null</c> while another section — or the list — is showing.</summary>
    public string OpenMeeting
    {
        get;
        private set => SetProperty(ref field, value);
    }

    /// <summary>The open meeting's full detail — <c>null</c> while none is open, or the load is still out.</summary>
    public Meeting Detail
    {
        get;
        private set => SetProperty(ref field, value);
    }

    /// <summary>The id of the meeting being recorded right now, or <c>null</c> while none is.</summary>
    public string RecordingMeeting
    {
        get;
        private set => SetProperty(ref field, value);
    }

    /// <summary>The full detail when it is the open one, else the list's copy.</summary>
    public Meeting Meeting(string id) => Full(id) ?? state.Meetings.FirstOrDefault(m => m.Id == id);

    /// <summary>The full detail of the meeting, or <c>null</c> when it is not the open one.</summary>
    public Meeting Full(string id) => Detail?.Id == id ? Detail : null;

    public string Notice(string id) => Notices.GetValueOrDefault(id);

    public string StatusText(Meeting m) =>
        RecordingMeeting == m.Id ? Texts.MeetingStatus_Recording : MeetingTexts.Status(m);

    public string FolderOf(string id) => Path.Combine(meetingsDir, id);

    // ---- opening ----

    private void OnNavigated(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(INavigator.Current))
        {
            return;
        }
        // Any route other than a meeting gives null, which is the list or another section.
        var id = (nav.Current as Navigation.Route.Meeting)?.Id;
        if (id == OpenMeeting)
        {
            // The list re-renders too — an update while this meeting is open lands there, and nothing about the
            // navigation changed, so this returning early is what keeps that working.
            return;
        }
        OpenMeeting = id;
        // A detail with the same id is kept, such as the one CreateAsync put there, and no second
        // load is started for it.
        if (Detail is not null && Detail.Id != id)
        {
            // Showing another meeting's detail under this one's route reads as the wrong recording.
            Detail = null;
        }
        // Moving to the list clears the detail through the check above, and nothing is loaded.
        if (id is not null && Detail is null)
        {
            Loading = LoadAsync(id);
        }
    }

    private void OnStateChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(AppState.Meetings))
        {
            return;
        }
        var meetings = state.Meetings;
        // The list's copy carries no transcript, so a change in any of these four fields loads the
        // full detail again instead of copying the row.
        if (Detail is { } detail && meetings.FirstOrDefault(m => m.Id == detail.Id) is { } row
            // Any change of a meeting that is on screen — not only its phase: a speaker edit keeps the phase, so
            // watching it alone would miss it.
            && (detail.Status != row.Status || detail.Error != row.Error || detail.Audio != row.Audio || detail.UpdatedAt != row.UpdatedAt))
        {
            Loading = LoadAsync(detail.Id);
        }
        var open = OpenMeeting;
        // Only a meeting that was in the previous list and is missing now counts as deleted. One
        // that is open but not yet listed, such as one just created, keeps its route.
        if (open is not null && known.Any(k => k.Id == open) && meetings.All(k => k.Id != open))
        {
            // The meeting was deleted from under its own screen — an agent's tool, another window. Leaving the route
            // there would throw the next reload at a meeting that is gone.
            nav.Navigate(new Navigation.Route.Meetings());
        }
        // Updated only after the check above, which needs the earlier list.
        known = meetings;
        // A meeting's Working flag can change with any list update.
        UpdateAwake();
    }

    private void OnResynced(object sender, EventArgs e)
    {
        // After a reconnect the open meeting's status can only be read again — a detail cached before the drop may
        // no longer be true.
        if (OpenMeeting is { } id)
        {
            Loading = LoadAsync(id);
        }
    }

    /// <summary>Keeps a detail only while it still is the meeting on screen, and only as new as what is stored — a
    /// slow reply that lands after a newer one must not put the earlier one back above it.</summary>
    /// <remarks><c>UpdatedAt</c> is RFC 3339 with a fixed offset, which sorts as text only within one offset, so the
    /// instants are parsed.</remarks>
    private void Store(Meeting m)
    {
        if (m.Id != OpenMeeting)
        {
            return;
        }
        // Only a strictly older reply is dropped; an equal time still replaces the held detail. An
        // incoming time that fails to parse reads as the minimum, so it never replaces a held time
        // that parses.
        if (Detail is { } held && held.Id == m.Id && Time(m.UpdatedAt) < Time(held.UpdatedAt))
        {
            return;
        }
        Detail = m;
    }

    /// <summary>
    /// A string without an offset is read as UTC, so it compares as an instant with the ones that
    /// have an offset.
    /// </summary>
    private static DateTimeOffset Time(string rfc3339) =>
        DateTimeOffset.TryParse(rfc3339, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var t)
            ? t
            : DateTimeOffset.MinValue;

    private void SetNotice(string id, string text)
    {
        // An unchanged line, including null over no entry, raises no change.
        if (Notices.GetValueOrDefault(id) == text)
        {
            return;
        }
        // A new dictionary each time, so SetProperty sees a new reference and raises the change. A
        // view holding the previous one keeps a consistent snapshot.
        var next = new Dictionary<string, string>(Notices);
        if (text is null)
        {
            next.Remove(id);
        }
        else
        {
            next[id] = text;
        }
        Notices = next;
    }

    /// <summary>Keeps the machine awake while a recording runs or any meeting is working; asked after every change to
    /// what is known, so the list and the recording both keep it current.</summary>
    private void UpdateAwake()
    {
        var now = RecordingMeeting is not null || state.Meetings.Any(m => m.Working);
        // KeepAwake is called only on a change, so each hold gets exactly one release.
        if (now == awake)
        {
            return;
        }
        awake = now;
        sleep.KeepAwake(now);
    }

    /// <summary>
    /// Throws when no core is running. The filters in Act, Attempt and LoadAsync catch this as they
    /// catch any core failure. Methods that call Api directly pass it on to their caller.
    /// </summary>
    private CoreApi Api => state.Api ?? throw new CoreException("core_down", "core not running");

    // ---- loading ----

    /// <summary>The full transcript — the list's copy carries none.</summary>
    public async Task LoadAsync(string id)
    {
        try
        {
            var m = await Api.GetMeetingAsync(id);
            Store(m);
            // A phase that is no longer working has no progress estimate to show — this covers the detail arriving
            // after the run is over.
            if (!m.Working && state.MeetingProgress.ContainsKey(id))
            {
                // Replaced rather than changed in place, so the state's setter sees a new value.
                var next = new Dictionary<string, double>(state.MeetingProgress);
                next.Remove(id);
                state.MeetingProgress = next;
            }
        }
        catch (Exception e) when (e is CoreException or OperationCanceledException)
        {
            // A successful load does not clear an existing notice. Only a failure writes one.
            SetNotice(id, MeetingTexts.Error(e));
        }
    }

    /// <summary>Re-reads the detail without speaking when the core cannot be read — a watching tick must not put a
    /// notice over the screen it keeps fresh.</summary>
    public async Task RefreshQuietAsync(string id)
    {
        try
        {
            Store(await Api.GetMeetingAsync(id));
        }
        catch (Exception e) when (e is CoreException or OperationCanceledException)
        {
        }
    }

    // ---- creating ----

    /// <summary>Creates one and opens it.</summary>
    public async Task CreateAsync(string title, string template, string model)
    {
        // A failed create throws to the caller, and nothing here changes.
        var m = await Api.CreateMeetingAsync(new NewMeeting(title, template, model));
        // Detail and OpenMeeting are set before navigating. OnNavigated then sees the same id and
        // returns without loading the meeting a second time.
        Detail = m;
        OpenMeeting = m.Id;
        nav.Navigate(new Navigation.Route.Meeting(m.Id));
    }

    /// <summary>Records the consent for the meeting, and stores the answer.</summary>
    public Task<bool> ConsentAsync(string id) => Call(id, api => api.ConsentAsync(id));

    // ---- checkbox ----

    /// <summary>Marks the meeting reviewed, or puts it back in the inbox — <c>True</c> once the core has the answer.</summary>
    /// <remarks>A failure surfaces as the alert, so that it does not look like the box simply flipped back.</remarks>
    public async Task<bool> SetCheckedAsync(string id, bool isChecked)
    {
        try
        {
            Store(await Api.SetMeetingCheckedAsync(id, isChecked));
            return true;
        }
        catch (Exception e) when (e is CoreException or OperationCanceledException)
        {
            Alert = ErrorTexts.For(e);
            return false;
        }
    }

    // ---- field and summary ----

    /// <summary>Writes one analysis field.</summary>
    public Task SetFieldAsync(string id, string field, string value) =>
        Call(id, api => api.PatchFieldAsync(id, field, new FieldPatch(value, null)));

    public Task SetSummaryAsync(string id, string text) =>
        Call(id, api => api.PatchSummaryAsync(id, new SummaryPatch(text, null)));

    // ---- speakers and names ----

    /// <summary>Gives one speaker a name (<c>s1</c>..) or one summary name a link (<c>a1</c>..), and reloads.</summary>
    public Task RenameAsync(string id, string speaker, string name)
    {
        var m = Meeting(id);
        // A meeting not known from the detail or the list sends nothing.
        return m is null
            ? Task.CompletedTask
            : Call(id, api => api.UpdateMeetingAsync(id, MeetingRules.Renaming(m, speaker, name)));
    }

    /// <summary>Switches the meeting to another template.</summary>
    public async Task ChangeTemplateAsync(string id, string template)
    {
        var m = Meeting(id);
        if (m is null)
        {
            return;
        }
        // A failure throws to the caller before the notice is cleared, so the old line stays.
        Store(await Api.UpdateMeetingAsync(id, MeetingRules.ChangingTemplate(m, template)));
        SetNotice(id, null);
    }

    /// <summary>Re-analyses the stored transcript under the chosen model, replacing the analysis part only.</summary>
    public async Task ReevaluateAsync(string id, string model)
    {
        // The second argument is the same flag that ProcessAsync passes as again. Failures throw
        // to the caller.
        await Api.ProcessMeetingAsync(id, true, "transcript", model);
        SetNotice(id, null);
    }

    // ---- term learning ----

    /// <summary>Asks the core to add one heard form as a glossary term — the call says whether the term was new,
    /// repeated, or invalid.</summary>
    public Task<GlossaryAdded> AddGlossaryTermAsync(string term, string heard) =>
        Api.AddGlossaryTermAsync(term, heard);

    // ---- merge and join ----

    public Task MergeSpeakersAsync(string id, IReadOnlyList<string> from, string into) =>
        Call(id, api => api.MergeSpeakersAsync(id, from, into));

    public Task JoinSpeakersAsync(string id) => Call(id, api => api.JoinSpeakersAsync(id));

    // ---- export ----

    /// <summary>Writes the Markdown view — to <paramref name="path"/>, or next to the files when none is given.</summary>
    /// <remarks>Returns whether a file was written, so the sheet that asked for the save can close: a failure must leave
    /// it open. On a failure the detail is re-read, keeping the failure's line.</remarks>
    public async Task<bool> ExportAsync(string id, string path = null)
    {
        // Call has already put the failure's line on the meeting's notice.
        var ok = await Call(id, api => api.ExportMeetingAsync(id, path));
        if (!ok)
        {
            await ReloadKeepingNotice(id);
        }
        return ok;
    }

    /// <summary>Reloads a meeting without losing the sentence about it — a refusal's own line must survive the reload.</summary>
    private async Task ReloadKeepingNotice(string id)
    {
        var notice = Notice(id);
        await LoadAsync(id);
        // A failing reload's own line takes precedence. The earlier line is put back only when no
        // line is left.
        if (Notice(id) is null && notice is not null)
        {
            SetNotice(id, notice);
        }
    }

    // ---- templates and settings ----

    /// <summary>Adds a template from the given path — the rows arrive on the core's state, so a change made elsewhere
    /// shows up the same way.</summary>
    /// <remarks>The returned string is the failure the caller puts in its own sheet; <c>null</c> is the success case.</remarks>
    public Task<string> AddTemplateAsync(string path) => SettingsCall(api => api.AddMeetingTemplateAsync(new NewMeetingTemplate(path)));

    /// <summary>Renames a template, or makes it the default.</summary>
    public Task<string> UpdateTemplateAsync(string id, string name = null, bool? isDefault = null) =>
        SettingsCall(api => api.UpdateMeetingTemplateAsync(id, new MeetingTemplatePatch(name, isDefault)));

    public Task<string> DeleteTemplateAsync(string id) => SettingsCall(api => api.DeleteMeetingTemplateAsync(id));

    /// <summary>Changes the meetings settings.</summary>
    public Task<string> SetSettingsAsync(string folder = null, int? audioRetentionDays = null, bool? oneSpeaker = null, bool? expert = null, bool? livePreview = null) =>
        SettingsCall(api => api.SetMeetingSettingsAsync(new MeetingSettingsPatch(folder, audioRetentionDays, oneSpeaker, expert, livePreview)));

    /// <summary>
    /// Every settings and template call reports failures through the template wording.
    /// </summary>
    private Task<string> SettingsCall(Func<CoreApi, Task> body) => Attempt(body, MeetingTexts.TemplateError);

    /// <summary>Runs a call that answers with the new detail, and stores it. <paramref name="body"/> receives the
    /// resolved API so that <see cref="Api"/> throwing is caught like any other failure.</summary>
    private Task<bool> Call(string id, Func<CoreApi, Task<Meeting>> body) =>
        Act(id, async api => Store(await body(api)));

    private async Task<bool> Act(string id, Func<CoreApi, Task> body)
    {
        // Cleared before the call, so a success leaves no line and a failure replaces the old one.
        SetNotice(id, null);
        try
        {
            await body(Api);
            return true;
        }
        catch (Exception e) when (e is CoreException or OperationCanceledException)
        {
            SetNotice(id, MeetingTexts.Error(e));
            return false;
        }
    }

    /// <summary>Runs a call that needs no local copy of the result, and hands back the line it could not finish
    /// with — <c>null</c> is the success case, and the caller decides where a failure goes.</summary>
    private async Task<string> Attempt(Func<CoreApi, Task> body, Func<Exception, string> why = null)
    {
        try
        {
            await body(Api);
            return null;
        }
        catch (Exception e) when (e is CoreException or OperationCanceledException)
        {
            // Without a wording of its own, the general error text is used.
            return (why ?? ErrorTexts.For)(e);
        }
    }
}
