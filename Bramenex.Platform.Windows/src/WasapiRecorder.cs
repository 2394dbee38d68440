using System.Runtime.InteropServices;
using Bramenex.Client.Audio;
using Bramenex.Client.Core;
using Microsoft.Extensions.Logging;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace Bramenex.Platform.Windows;

/// <summary>One WASAPI capture stream at a time, plus a metering-only preview for the device
/// picker.  <see cref="StartAsync"/> opens the device on a worker thread.</summary>
public sealed class WasapiRecorder : IRecorder
{
    private readonly WasapiAudioDevices devices;

    public WasapiRecorder(WasapiAudioDevices devices)
    {
        this.devices = devices;
        // Unsubscribed first in Dispose, so an endpoint loss reported during teardown can't
        // interrupt a take that is being stopped.
        devices.Lost += OnLost;
    }

    public void Dispose()
    {
        devices.Lost -= OnLost;
        // The preview and the take are independent captures; each is released on its own.
        EndPreview();
        Stop();
    }

    public event Action<float, double>? Progress;
    public event Action? Interrupted;
    public event Action<float>? Level;

    private sealed class Running(MMDevice device, WasapiCapture capture, Take take)
    {
        public MMDevice Device { get; } = device;
        public WasapiCapture Capture { get; } = capture;
        public Take Take { get; } = take;
        /// <summary>
        /// Read once while the device is live, so OnLost compares ids without touching the COM
        /// device.
        /// </summary>
        public string Id { get; } = device.ID;
        public bool Interrupted { get; set; }
    }

    private readonly Lock sync = new();
    private Running? running;
    // Held while Start is opening the device, so a second Start can't overlap it.
    private bool starting;
    /// <summary>A metering-only capture for the picker; nothing is written to disk.</summary>
    private (MMDevice Device, WasapiCapture Capture)? preview;

    /// <summary>Bumps on every <see cref="EndPreview"/>, so a restart still waiting on a dead
    /// device's capture can tell it was superseded and not open a second one.</summary>
    private int previews;

    public void Preview(string deviceId)
    {
        EndPreview();
        int run;
        // The generation after EndPreview bumped it; any later EndPreview makes this run stale.
        lock (sync) run = previews;
        Task.Run(() => StartPreview(deviceId, run, again: true));
    }

    /// <param name="again">Whether a preview that stops on its own is restarted; it is
    /// restarted once, not forever.</param>
    private void StartPreview(string deviceId, int run, bool again)
    {
        MMDevice? device = null;
        WasapiCapture? capture = null;
        try
        {
            using (var enumerator = new MMDeviceEnumerator()) device = enumerator.GetDevice(deviceId);
            if (device.State != DeviceState.Active) throw new InvalidOperationException("inactive");
            capture = new WasapiCapture(device, useEventSync: true, audioBufferMillisecondsLength: 100);
            // A take with no path only meters. Level stops reporting once this run is superseded.
            var levels = new Take(null, Wasapi.FormatOf(capture.WaveFormat),
                (level, _) =>
                {
                    lock (sync) if (run != previews) return;
                    Level?.Invoke(level);
                });
            capture.DataAvailable += (_, a) => levels.Process(a.Buffer.AsSpan(0, a.BytesRecorded));
            // Cleanup runs on a worker, not inside the capture's own stop event.
            capture.RecordingStopped += (_, _) => Task.Run(() =>
            {
                (MMDevice Device, WasapiCapture Capture)? gone;
                lock (sync)
                {
                    // A superseded run leaves the capture to whoever replaced it.
                    if (run != previews) return;
                    gone = preview;
                    preview = null;
                }
                gone?.Capture.Dispose();
                gone?.Device.Dispose();
                // Restarted once with again false, so a device that keeps stopping can't loop
                // forever.
                if (again) StartPreview(deviceId, run, again: false);
            });
            lock (sync)
            {
                // The check and publishing happen under one lock. A later EndPreview can't miss
                // this capture, and a running or starting take always wins over a preview.
                if (run != previews || running is not null || starting) throw new InvalidOperationException("superseded");
                capture.StartRecording();
                preview = (device, capture);
            }
        }
        catch (Exception e) when (e is COMException or UnauthorizedAccessException or ArgumentException or InvalidOperationException)
        {
            // Preview failures are silent; only the half-built objects are released.
            capture?.Dispose();
            device?.Dispose();
        }
    }

    public void EndPreview()
    {
        (MMDevice Device, WasapiCapture Capture)? ended;
        lock (sync)
        {
            previews++;
            ended = preview;
            preview = null;
        }
        if (ended is null) return;
        // Disposed off the caller's thread: a capture whose pump has stalled can block in Dispose.
        Task.Run(() => { ended.Value.Capture.Dispose(); ended.Value.Device.Dispose(); });
    }

    public Task<RecorderTrouble?> StartAsync(string folder, string deviceId) =>
        Task.Run(() => Start(folder, deviceId));

    private RecorderTrouble? Start(string folder, string deviceId)
    {
        // The preview may hold the same endpoint, so it is ended before the take opens it.
        EndPreview();
        lock (sync)
        {
            if (running is not null || starting) return RecorderTrouble.Failed;
            // Reserves the slot while the lock is released during the slow device open; the
            // finally clears it on every path.
            starting = true;
        }
        try
        {
            MMDevice device;
            try
            {
                using var enumerator = new MMDeviceEnumerator();
                device = enumerator.GetDevice(deviceId);
            }
            catch (Exception e) when (e is COMException or UnauthorizedAccessException or ArgumentException)
            {
                // An id GetDevice rejects counts as no mic; COM failures map through their
                // HResult.
                return e is ArgumentException ? RecorderTrouble.NoInput : Wasapi.TroubleOf(e.HResult);
            }

            WasapiCapture? capture = null;
            Take? take = null;
            try
            {
                if (device.State != DeviceState.Active) return Release(device, capture, take, RecorderTrouble.NoInput);

                capture = new WasapiCapture(device, useEventSync: true, audioBufferMillisecondsLength: 100);
                try
                {
                    take = new Take(
                        Path.Combine(folder, Wav.TakeName(DateTimeOffset.UtcNow)),
                        Wasapi.FormatOf(capture.WaveFormat),
                        (level, seconds) => Progress?.Invoke(level, seconds));
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException)
                {
                    // A take file that can't be created is reported as failed.
                    return Release(device, capture, null, RecorderTrouble.Failed);
                }

                // A non-null local for the callback to capture.
                var current = take;
                capture.DataAvailable += (_, a) => current.Process(a.Buffer.AsSpan(0, a.BytesRecorded));

                var r = new Running(device, capture, take);
                // After Stop has cleared running, Interrupt ignores this stop.
                capture.RecordingStopped += (_, _) => Interrupt(r);
                capture.StartRecording();
                // Published only after StartRecording succeeds; if it throws, running stays null
                // and the catch releases everything.
                lock (sync) running = r;
                // A mic that died *while* StartRecording was spinning the pump hasn't always
                // raised RecordingStopped by the time it returns; without this the take runs
                // on a dead pump forever.
                if (capture.CaptureState == CaptureState.Stopped) Interrupt(r);
                return null;
            }
            catch (Exception e) when (e is COMException or UnauthorizedAccessException or InvalidOperationException)
            {
                // InvalidOperationException maps to Failed; COM and access failures map through
                // their HResult.
                return Release(device, capture, take, e is InvalidOperationException ? RecorderTrouble.Failed : Wasapi.TroubleOf(e.HResult));
            }
        }
        finally { lock (sync) starting = false; }
    }

    /// <summary>
    /// Returns the trouble so every failure path can end with a single return.
    /// </summary>
    private static RecorderTrouble Release(MMDevice device, WasapiCapture? capture, Take? take, RecorderTrouble trouble)
    {
        capture?.Dispose();
        device.Dispose();
        // The failed recorder never surfaces the take, so a file already on disk is ours to clean.
        if (take?.Finish() is { } stranded) Delete(stranded.Item1);
        return trouble;
    }

    public string? TakePath { get { lock (sync) return running?.Take.Path; } }

    public RecordedTake? Stop()
    {
        Running? r;
        // Cleared before disposing, so a stop raised by the disposal finds a different running and
        // stays quiet.
        lock (sync) { r = running; running = null; }
        if (r is null) return null;

        r.Capture.Dispose();
        r.Device.Dispose();    // releases NAudio's proxy for the endpoint we enumerated (not a lock)
        // Finish yields the file path and its length in seconds.
        var (path, seconds) = r.Take.Finish()!.Value;

        // An empty take is not worth keeping.
        if (seconds <= 0) { Delete(path); return null; }
        return new RecordedTake(path, seconds);
    }

    // The device list reports an endpoint gone; a take running on that endpoint is interrupted.
    private void OnLost(string id)
    {
        Running? r;
        lock (sync) r = running;
        // Endpoint ids are compared ignoring case.
        if (r is not null && string.Equals(r.Id, id, StringComparison.OrdinalIgnoreCase)) Interrupt(r);
    }

    /// <summary>Idempotent: <see cref="OnLost"/> and the capture's stop can both land.
    /// Skipped when the take has already been finalised — <see cref="Interrupted"/> would otherwise
    /// fire on a stream <see cref="Stop"/> disposed on purpose.</summary>
    private void Interrupt(Running r)
    {
        // Check-and-set under the lock fires the event at most once per take; the handler runs
        // outside the lock.
        lock (sync) { if (!ReferenceEquals(running, r) || r.Interrupted) return; r.Interrupted = true; }
        Interrupted?.Invoke();
    }

    private static void Delete(string path)
    {
        // Best effort; a file that can't be deleted is left.
        try { File.Delete(path); } catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }
}
