using System.Diagnostics;
using Bramenex.Client.Audio;

namespace Bramenex.Client.Fakes;

/// <summary>
/// An <see cref="IAudioPlayer"/> test double that maps the wall clock onto 16 kHz, 16-bit PCM time behind a 44-byte
/// header, so a unit test can press play, wait on real time, and check the position it expects.
/// </summary>
public sealed class FakeAudioPlayer : IAudioPlayer
{
    private readonly Stopwatch clock = new();
    private double length;
    private double offset;

    /// <summary>The path the player last opened, for read-back.</summary>
    public string? Opened { get; private set; }

    /// <summary>Opens <paramref name="path"/>, derives the length from the file, and returns whether the open held.</summary>
    public bool Open(string path)
    {
        if (!File.Exists(path))
        {
            return false;
        }
        Opened = path;
        // A file shorter than the 44-byte header gives a negative count here, which the next line
        // clamps to a length of zero.
        long pcm = new FileInfo(path).Length - 44;
        // Two bytes per sample at 16,000 samples a second. For example, a 32,044-byte file leaves
        // 32,000 PCM bytes, which is 1.0 s.
        length = Math.Max(0, pcm / 2.0 / Wav.SampleRate);
        offset = 0;
        // Reset rather than Stop, so reopening while playing starts again from time zero.
        clock.Reset();
        return true;
    }

    /// <summary>Starts the clock; a no-op if nothing is open.</summary>
    public void Play()
    {
        if (Opened is not null)
        {
            // Stopwatch.Start resumes from its elapsed time, so a play after Pause continues where
            // it stopped.
            clock.Start();
        }
    }

    /// <summary>Stops the clock, carrying what has elapsed into a later play.</summary>
    public void Pause() => clock.Stop();

    /// <summary>Stops the clock and forgets the file, so a later play starts from time zero.</summary>
    public void Close()
    {
        clock.Reset();
        Opened = null;
        offset = 0;
    }

    /// <summary>True while the clock runs and the position has not reached the end.</summary>
    public bool IsPlaying => clock.IsRunning && Position < length;

    /// <summary>The buffered offset plus the wall clock since the last play, capped at the length.</summary>
    public double Position => Math.Min(offset + clock.Elapsed.TotalSeconds, length);

    /// <summary>Closes the file; nothing is unmanaged.</summary>
    public void Dispose() => Close();
}
