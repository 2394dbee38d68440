using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Bramenex.Client.Meetings;
using Bramenex.Client.Platform;
using Bramenex.Client.State;

namespace Bramenex.Client.Updates;

/// <summary>
/// Asks once, and only where there is somebody to ask. A release waits in <see cref="UpdateStatus.ReadyToRestart"/> until
/// this is handed a moment; applying is never automatic. So the question is put only when a window is on screen and nothing
/// is being recorded, and then at most once per released version: <c>updatePromptedVersion</c> in the app-specific settings.
/// </summary>
public sealed class UpdatePrompt : IDisposable
{
    /// <summary>Where the answer is kept in the settings, read back across restarts so the question is never put twice.</summary>
    public const string AskedKey = "updatePromptedVersion";

    private readonly IUpdateService service;
    private readonly IDialogs dialogs;
    private readonly IUiDispatcher ui;
    private readonly IAppSettings settings;
    private readonly Func<bool> windowShown;
    private readonly MeetingsModel? meetings;
    /// <summary>
    /// Set while a dialog is open, so events arriving meanwhile do not open a second one.
    /// </summary>
    private bool asking;

    public UpdatePrompt(IUpdateService service, IDialogs dialogs, IUiDispatcher ui, IAppSettings settings,
        Func<bool> windowShown, MeetingsModel? meetings = null)
    {
        this.service = service;
        this.dialogs = dialogs;
        this.ui = ui;
        this.settings = settings;
        this.windowShown = windowShown;
        this.meetings = meetings;
        // RecordingMeeting is raised by the model and the meetings list by its State, so both are
        // watched.
        service.StateChanged += OnStateChanged;
        if (meetings is not null)
        {
            meetings.PropertyChanged += OnMeetings;
            meetings.State.PropertyChanged += OnMeetings;
        }
        // A release that is already waiting is considered straight away, behind the dispatcher, where it cannot run inside
        // the constructor's caller.
        ui.Post(Consider);
    }

    public void Dispose()
    {
        service.StateChanged -= OnStateChanged;
        if (meetings is not null)
        {
            meetings.PropertyChanged -= OnMeetings;
            meetings.State.PropertyChanged -= OnMeetings;
        }
    }

    /// <summary>The window has just been shown: a prompt waiting behind a tray-only start is put now, not at the next poll.</summary>
    public void WindowShown() => Consider();

    /// <summary>
    /// The service raises StateChanged from whichever thread finished its work, so the check is
    /// posted to the UI dispatcher.
    /// </summary>
    private void OnStateChanged(object? sender, UpdateState _) => ui.Post(Consider);

    private void OnMeetings(object? sender, PropertyChangedEventArgs e)
    {
        // Only these two changes can end a recording or working spell that held the prompt back.
        if (e.PropertyName is nameof(MeetingsModel.RecordingMeeting) or "Meetings")
        {
            Consider();
        }
    }

    /// <summary>Whether a recording is running, or one of the meetings is working.</summary>
    private bool Busy => meetings is not null
        && (meetings.RecordingMeeting is not null || meetings.State.Meetings.Any(m => m.Working));

    private void Consider()
    {
        // Only an exact match with the stored version skips the question. A newer ready version is
        // asked about again.
        if (asking
            || service.State is not { Status: UpdateStatus.ReadyToRestart, Version: { Length: > 0 } version }
            || settings.Get(AskedKey) == version
            || !windowShown() || Busy)
        {
            return;
        }
        asking = true;
        // The task is kept so a caller can await the question and its recorded answer.
        Asked = Ask(version);
    }

    /// <summary>What the question now put is waiting on, its answer recorded too.</summary>
    public Task Asked { get; private set; } = Task.CompletedTask;

    private async Task Ask(string version)
    {
        try
        {
            var restart = await dialogs.ConfirmAsync(new Confirmation(
                UpdateTexts.ReadyTitle(version), "Starte Bramenex neu, um sie zu installieren.",
                "Neu starten", false, true, "Später"));
            // The answer, wherever it came from: the same release is not to be put to its owner a second time.
            settings.Set(AskedKey, version);
            if (restart)
            {
                service.RestartToApply();
            }
        }
        finally
        {
            // Reset even when the dialog throws. The version was not stored then, so the same
            // release can be asked about again.
            asking = false;
        }
    }
}
