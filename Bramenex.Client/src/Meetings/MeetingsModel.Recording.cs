using System;
using System.IO;
using System.Threading.Tasks;
using Bramenex.Client.Audio;
using Bramenex.Client.Platform;
using Bramenex.Client.Wire;

namespace Bramenex.Client.Meetings;

public sealed partial class MeetingsModel
{
    public async Task StartRecordingAsync(string id)
    {
        // Only one recording at a time. A second start is ignored and leaves no notice.
        if (RecordingMeeting is not null)
        {
            return;
        }
        SetNotice(id, null);
        // Set before any await, so a second start during the device open returns above, and a stop
        // in that window can end it.
        RecordingMeeting = id;
        liveEnded = false;
        Trace = LevelTrace.Empty;
        Seconds = 0;
        Silent = false;
        Denied = false;
        // The silence warning measures from the start of this take only.
        loudest = 0;
        previewing = false;
        // Kept awake from the moment the microphone is asked for, before the device answers.
        UpdateAwake();
        var (input, fallback) = Microphones.Choose(settings.Get(MicrophoneKey), devices.Inputs(), devices.DefaultInputId());
        if (fallback)
        {
            // A saved choice can be stale, so the pick is put back rather than trusting the next recording to find it again.
            settings.Set(MicrophoneKey, "");
        }
        // Start is given the id straight — the one that will be used, whether the record has to fall back to the
        // default or not.
        RecorderTrouble? trouble;
        try
        {
            // The meeting's folder is made here: nothing else creates it before the first take.
            if (input is not null) Directory.CreateDirectory(FolderOf(id));
            // With no input, the recorder is never asked.
            trouble = input is null
                ? RecorderTrouble.NoInput
                : await recorder.StartAsync(FolderOf(id), input.Id);
        }
        catch
        {
            // A start that throws outright is one more open that did not happen.
            trouble = RecorderTrouble.Failed;
        }
        // A stop that ran during the open has already cleared the recording and the awake hold.
        // Only the take the recorder produced is left to remove, and no notice is set.
        if (trouble is null && RecordingMeeting != id)
        {
            // The meeting was closed while the microphone was still opening — a recording with nothing showing it
            // left on, so it is put back rather than stranded.
            var take = recorder.Stop();
            if (take is not null)
            {
                TryDelete(take.Path);
            }
            return;
        }
        if (trouble is { } why)
        {
            RecordingMeeting = null;
            UpdateAwake();
            // Cleared for any other trouble, so the retry replaces a stale Settings link.
            Denied = why == RecorderTrouble.Denied;
            SetNotice(id, why switch
            {
                RecorderTrouble.Denied => PlatformTexts.RecorderDenied(),
                RecorderTrouble.NoInput => Texts.Recorder_NoInput,
                _ => Texts.Recorder_Failed,
            });
            return;
        }
        // Through the same queue as the rest of them: a stop racing this start is then handed over after it.
        BeginLive(id);
    }

    /// <summary>Opens the core's live session for the running take, and shows the panel once it has.</summary>
    private void BeginLive(string id)
    {
        var path = recorder.TakePath;
        // With no take path there is no live session to open.
        if (path is not null)
        {
            QueueLive(() => ShowLiveAsync(id, path));
        }
    }

    private async Task ShowLiveAsync(string id, string path)
    {
        if (!await Api.StartMeetingLiveAsync(id, path))
        {
            return;
        }
        // Only while it still is the same recording, and the live session has not already ended.
        if (RecordingMeeting == id && recorder.TakePath == path && !liveEnded)
        {
            // Only the value "1" means hidden. The callback stores each toggle for the next
            // recording.
            Live = new LivePreview(settings.Get(LiveHiddenKey) == "1", hidden => settings.Set(LiveHiddenKey, hidden ? "1" : ""));
        }
    }

    /// <summary>
    /// Queued behind any pending start, so the delete never reaches the core before the session it
    /// ends.
    /// </summary>
    private void DiscardLive(string id) => QueueLive(() => Api.DeleteMeetingLiveAsync(id));

    /// <summary>Runs the live calls one after another; a failing one does not stop those after it.</summary>
    private void QueueLive(Func<Task> call)
    {
        // The current tail is captured before it is replaced. Otherwise the new call would wait on
        // itself.
        var previous = liveChain;
        liveChain = Next();

        async Task Next()
        {
            await previous;
            try
            {
                // Every failure is swallowed, so the chain never faults and later calls still run.
                await call();
            }
            catch (Exception)
            {
            }
        }
    }

    private void OnLive(object sender, MeetingLiveEvent e)
    {
        // Events for another meeting, or those that arrive while nothing is recording, are
        // dropped.
        if (e.Id != RecordingMeeting)
        {
            return;
        }
        if (e.Ended)
        {
            // The flag stops a start reply that lands after this from opening the panel again.
            liveEnded = true;
            Live = null;
            return;
        }
        // Lines are stamped with the elapsed seconds that were current when they arrived.
        Live?.Add(e.Text, e.Unsure, e.Skipped, Seconds);
    }

    public async Task StopRecordingAsync(bool interrupted = false)
    {
        if (RecordingMeeting is not { } id)
        {
            return;
        }
        // The UI is reset before the handover, so a refused attach still leaves nothing showing as
        // recording.
        var take = EndTake();
        if (take is null || !await Attach(id, take))
        {
            // The take was never handed over, so the live session would still be open with no recording to feed.
            DiscardLive(id);
        }
        // A line already set, such as an attach refusal, is kept over the interruption wording.
        if (interrupted && Notice(id) is null)
        {
            // An empty take is a refusal nobody else says, and would otherwise put nothing where the reason belongs.
            SetNotice(id, take is null ? Texts.Recorder_InterruptedEmpty : Texts.Recorder_Interrupted);
        }
    }

    /// <summary>Puts the recording down with nothing handed over — the client is quitting.</summary>
    public void AbandonRecording()
    {
        if (RecordingMeeting is { } id)
        {
            EndTake();
            // End what the core has open, so that nothing is left saying it is still running.
            DiscardLive(id);
        }
    }

    /// <summary>Stops the recorder and puts back everything the running recording showed — the same whether the user
    /// stopped, the device failed, or the platform took the microphone away.</summary>
    private RecordedTake EndTake()
    {
        // Can return null when there is no take.
        var take = recorder.Stop();
        RecordingMeeting = null;
        Trace = LevelTrace.Empty;
        Silent = false;
        Live = null;
        UpdateAwake();
        return take;
    }

    /// <summary>Hands a take over as the meeting's audio, and re-reads it — <c>False</c> when the core refused.</summary>
    private Task<bool> Attach(string id, RecordedTake take) =>
        Call(id, api => api.AttachAudioAsync(id, take.Path, take.Seconds));

    private void OnProgress(float level, double seconds) =>
        state.Ui.Post(() =>
        {
            // A progress reading posted before a stop can run after it. Without this check it
            // would refill the bar of a recording that is gone.
            if (RecordingMeeting is null)
            {
                return;
            }
            Trace = Trace.Push(level);
            Seconds = seconds;
            // A running maximum since the start. For example, readings of 0.02 and 0.05 for 6 s
            // show the warning, and a single reading of 0.12 clears it for the rest of the take.
            loudest = System.Math.Max(loudest, level);
            Silent = seconds >= SilentAfter && loudest < SilentLevel;
            Live?.Tick(seconds);
        });

    private void OnInterrupted() =>
        state.Ui.Post(() => StopRecordingAsync(interrupted: true));

    private static void TryDelete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }
    }

    // ---- levels ----

    /// <summary>Reads a microphone's level while nothing is recording, in the same bar the recording uses; returns the
    /// preview's number for <see cref="EndPreview"/>, which can release the microphone only while it still is the one running.</summary>
    public int Preview(string deviceId)
    {
        // Raised even when no preview starts. An EndPreview that holds an older number then does
        // nothing.
        previews++;
        // While recording, the bar belongs to the take. previewing stays false, so EndPreview on
        // this number does nothing.
        if (RecordingMeeting is not null)
        {
            return previews;
        }
        Trace = LevelTrace.Empty;
        previewing = true;
        recorder.Preview(deviceId);
        return previews;
    }

    public void EndPreview(int run)
    {
        if (!previewing || run != previews)
        {
            return;
        }
        Trace = LevelTrace.Empty;
        previewing = false;
        recorder.EndPreview();
    }

    private void OnLevel(float level)
    {
        // Read when the level arrives, before the post. Levels from a preview that was ended or
        // replaced in the meantime are then dropped on the UI thread.
        var run = System.Threading.Volatile.Read(in previews);
        state.Ui.Post(() =>
        {
            if (previewing && run == previews)
            {
                Trace = Trace.Push(level);
            }
        });
    }

}
