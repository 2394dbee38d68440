using System.Buffers.Binary;
using Bramenex.Client.Audio;

namespace Bramenex.Client.Fakes;

// Plays a scripted WAV into the take through the same Take processor a real recorder
// uses, in packets of a 100 ms cadence, as 48 kHz stereo float. Without a WAV it
// synthesises tone bursts; nothing follows after Stop.
public sealed class FakeRecorder : IRecorder
{
    const int Rate = 48000;
    /// <summary>
    /// 4800 frames, one 100 ms packet at 48 kHz.
    /// </summary>
    const int PacketFrames = Rate / 10;
    static readonly AudioFormat Format = new(Rate, 2, SampleKind.Float32);

    readonly bool manual;
    readonly short[] source; // resampled mono at 48 kHz when a WAV was scripted
    readonly object sync = new();
    Take take;
    Take preview;
    Timer timer;
    long frame;
    bool interrupted;

    public FakeRecorder(string sourceWav = null, bool manual = false)
    {
        this.manual = manual;
        if (sourceWav != null) source = ReadMono(sourceWav);
    }

    public event Action<float, double> Progress;
    public event Action Interrupted;
    public event Action<float> Level;

    // What the next start reports instead of starting (the host's refusal test).
    public RecorderTrouble? NextTrouble { get; set; }

    public bool Recording { get { lock (sync) return take != null; } }
    public string TakePath { get { lock (sync) return take?.Path; } }
    public string Device { get; private set; }

    public void Preview(string deviceId)
    {
        EndPreview();
        lock (sync)
        {
            // While a take runs, a preview is not started and the take's own Level reporting
            // stands in.
            if (take != null) return; // a running take already gets the packets
            preview = new(null, Format, (l, _) => Level?.Invoke(l));
            frame = 0;
            // First tick after 100 ms, then every 100 ms. In manual mode only the test's Pump
            // calls feed packets.
            if (!manual) timer = new(_ => Pump(1), null, 100, 100);
        }
    }

    public void EndPreview()
    {
        lock (sync)
        {
            if (preview == null) return;
            preview = null;
        }
        EndTimer();
    }

    public Task<RecorderTrouble?> StartAsync(string folder, string deviceId)
    {
        EndPreview();

        // The scripted refusal is used once and then cleared. It comes after EndPreview, so a
        // refused start still ends the preview.
        if (NextTrouble is { } refusal)
        {
            NextTrouble = null;
            return Task.FromResult<RecorderTrouble?>(refusal);
        }

        lock (sync)
        {
            // A second start during a take reports Failed and leaves the running take alone.
            if (take != null) return Task.FromResult<RecorderTrouble?>(RecorderTrouble.Failed);
            // A folder that cannot be written reports Failed instead of throwing to the caller.
            try { take = new(Path.Combine(folder, Wav.TakeName(DateTimeOffset.UtcNow)), Format, (l, s) => Progress?.Invoke(l, s)); }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                return Task.FromResult<RecorderTrouble?>(RecorderTrouble.Failed);
            }

            Device = deviceId;
            frame = 0;
            interrupted = false;
            if (!manual) timer = new(_ => Pump(1), null, 100, 100);
        }

        return Task.FromResult<RecorderTrouble?>(null);
    }

    // Hand the take its next N cadence-sized packets now. The timer pumps
    // automatically; tests pump by hand for timing-independent assertions. Each
    // packet is made and processed under the lock, one packet buffer at a time.
    public void Pump(int packets)
    {
        for (var i = 0; i < packets; i++)
        {
            lock (sync)
            {
                // A running take gets the packets before a preview. With neither, the rest of the
                // requested packets are skipped.
                var target = take ?? preview;
                if (target == null) break;
                // Process runs under the lock, so Stop cannot take the Take away halfway through a
                // packet.
                target.Process(Packet());
            }
        }
    }

    public void Interrupt()
    {
        lock (sync)
        {
            // Interrupted fires at most once per take, and never without a take.
            if (take == null || interrupted) return;
            interrupted = true;
        }
        // Raised outside the lock, so a handler can call Stop without deadlocking.
        Interrupted?.Invoke();
    }

    public RecordedTake Stop()
    {
        Take finished;
        lock (sync)
        {
            finished = take;
            take = null;
            Device = null;
        }
        EndTimer();

        // No take, or a Finish that gives nothing, ends as null.
        if (finished?.Finish() is not { } done) return null;
        var (path, seconds) = done;
        // A take of zero seconds counts as no take: the file is deleted and null is returned.
        if (seconds > 0) return new(path, seconds);
        // Only an IOException on the delete is swallowed.
        try { File.Delete(path); } catch (IOException) { }
        return null;
    }

    public void Dispose() { EndPreview(); Stop(); }

    // One timer owner per moment: Stop and EndPreview both end the timer here. The
    // disposal waits for an in-flight callback before returning, so no Pump touches
    // a finished Take afterwards.
    void EndTimer()
    {
        Timer ending;
        // The timer is taken under the lock and disposed outside it, so a callback waiting for the
        // lock can finish.
        lock (sync) { ending = timer; timer = null; }
        if (ending == null) return;
        using var done = new ManualResetEvent(false);
        // Dispose(WaitHandle) signals once the running callbacks are done. Waiting here is what
        // keeps Pump from touching the take after Stop.
        if (ending.Dispose(done)) done.WaitOne();
    }

    // One cadence's packet of the current source or synthesis (frame-driven, no
    // clock reads), the same sample on both channels.
    byte[] Packet()
    {
        // 4800 frames × 2 channels × 4 bytes of float = 38400 bytes.
        var buffer = new byte[PacketFrames * 8];
        for (var i = 0; i < PacketFrames; i++)
        {
            // Past the end of the scripted WAV the packets are silence. 16-bit samples are scaled
            // to −1..1, so −32768 gives −1.0.
            var v = source == null ? Synthetic(frame) : frame < source.Length ? source[frame] / 32768f : 0;
            BinaryPrimitives.WriteSingleLittleEndian(buffer.AsSpan(i * 8), v);
            BinaryPrimitives.WriteSingleLittleEndian(buffer.AsSpan(i * 8 + 4), v);
            frame++;
        }
        return buffer;
    }

    // Voice-like bursts: a 160 Hz tone with two overtones, gated on and off by slow
    // sines so the take has sound and pauses.
    static float Synthetic(long n)
    {
        var t = n / (double)Rate;
        // The 2 Hz half-wave opens for 0.25 s in every 0.5 s. The 0.3 Hz term closes the gate
        // entirely while it is below −0.6, which gives longer pauses.
        var gate = Math.Max(0, Math.Sin(4 * Math.PI * t)) * (Math.Sin(2 * Math.PI * 0.3 * t) > -0.6 ? 1 : 0);
        // The tone peaks at no more than 1.75, so with 0.18 the sample stays under about 0.32.
        var tone = Math.Sin(2 * Math.PI * 160 * t) + 0.5 * Math.Sin(2 * Math.PI * 320 * t) + 0.25 * Math.Sin(2 * Math.PI * 480 * t);
        return (float)(0.18 * gate * tone);
    }

    // Minimal RIFF reader: 16-bit PCM, the first channel of each frame, resampled to
    // 48 kHz by picking the nearest earlier sample.
    static short[] ReadMono(string path)
    {
        var b = File.ReadAllBytes(path);
        var channels = 1;
        // Used as they are when a data chunk comes before any fmt chunk.
        var hz = 16000;
        // Skips the 12-byte RIFF header ("RIFF", size, "WAVE") to the first chunk.
        var at = 12;
        while (at + 8 <= b.Length)
        {
            var fourcc = System.Text.Encoding.ASCII.GetString(b, at, 4);
            var size = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(at + 4));
            if (fourcc == "fmt ")
            {
                // In the fmt body, the channel count follows the 2-byte format tag, and the sample
                // rate follows it.
                channels = BinaryPrimitives.ReadInt16LittleEndian(b.AsSpan(at + 10));
                hz = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(at + 12));
            }
            else if (fourcc == "data")
            {
                var data = b.AsSpan(at + 8, Math.Min(size, b.Length - at - 8));
                // Example: 32000 data bytes at 16 kHz mono are 16000 samples, which give 48000
                // frames at 48 kHz.
                var frames = data.Length / 2 / channels * (long)Rate / hz;
                var mono = new short[frames];
                for (var i = 0; i < frames; i++)
                {
                    // At 16 kHz, frames 0, 1 and 2 all read source sample 0. Each sample is
                    // repeated, not interpolated.
                    var src = (int)(i * (long)hz / Rate);
                    mono[i] = BinaryPrimitives.ReadInt16LittleEndian(data[(src * channels * 2)..]);
                }
                return mono;
            }
            // RIFF chunks are padded to an even size, so an odd size skips one more byte.
            at += 8 + size + (size & 1);
        }
        return [];
    }
}
