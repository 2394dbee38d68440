using System.Runtime.InteropServices;
using Bramenex.Client.Audio;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace Bramenex.Platform.Windows;

/// <summary>WASAPI playback of a recorded take on the default playback device, independent
/// of the recorder.</summary>
public sealed class WasapiPlayer : IAudioPlayer
{
    private string? path;
    private WaveFileReader? reader;
    private MMDevice? device;
    private WasapiOut? output;

    public bool Open(string file)
    {
        // The previous file is always released. On failure, path is cleared so a later Play or
        // rebuild does nothing.
        Close();
        path = file;
        if (Build()) return true;
        path = null;
        return false;
    }

    /// <summary>(Re)builds the reader and output against whatever default playback endpoint
    /// is current <em>now</em>.</summary>
    private bool Build()
    {
        // Released first so a rebuild never leaks the previous output, device or reader.
        Release();
        if (path is null) return false;

        try
        {
            reader = new WaveFileReader(path);
            using var enumerator = new MMDeviceEnumerator();
            // Resolved at build time; a later change of default device is picked up only by a
            // rebuild.
            device = enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);

            // The device's own mix format, not a guessed channel count: feeding the wrong one
            // produces silence, not an error.
            WaveFormat mix;
            using (var client = device.AudioClient) mix = client.MixFormat;

            ISampleProvider source = reader.ToSampleProvider();
            // Resampled to the mix rate before widening. For example, a 44100 Hz take on a 48000
            // Hz device is resampled.
            if (source.WaveFormat.SampleRate != mix.SampleRate)
                source = new NAudio.Wave.SampleProviders.WdlResamplingSampleProvider(source, mix.SampleRate);
            // Only a mono source is widened to the device's channel count.
            if (source.WaveFormat.Channels == 1 && mix.Channels > 1)
                source = new MonoToChannels(source, mix.Channels);

            output = new WasapiOut(device, AudioClientShareMode.Shared, useEventSync: true, latency: 200);
            output.Init(source.ToWaveProvider());
            return true;
        }
        catch (Exception e) when (e is COMException or IOException or UnauthorizedAccessException or FormatException or InvalidOperationException
            or ArgumentException)
        {
            Release();
            return false;
        }
    }

    public void Play()
    {
        // A take played to its end is rebuilt, so Play starts again from the beginning on the
        // current default device. If the rebuild fails, nothing plays.
        if (output is { PlaybackState: PlaybackState.Stopped }
            && reader is { Position: var at, Length: var len } && at >= len
            && !Build())
        {
            return;
        }
        output?.Play();
    }

    public void Pause() => output?.Pause();

    public void Close()
    {
        Release();
        path = null;
    }

    private void Release()
    {
        // The output goes before the device and the reader it draws from.
        output?.Dispose(); output = null;
        device?.Dispose(); device = null;
        reader?.Dispose(); reader = null;
    }

    public bool IsPlaying => output?.PlaybackState == PlaybackState.Playing;
    /// <summary>
    /// Zero when nothing is open.
    /// </summary>
    public double Position => reader?.CurrentTime.TotalSeconds ?? 0;

    public void Dispose() => Close();
}

/// <summary>Mono applied to every target channel.  NAudio's MonoToStereoSampleProvider
/// caps at two; a 5.1/7.1 device would take its extra channels silent (a silent speaker,
/// no error).</summary>
internal sealed class MonoToChannels(ISampleProvider source, int channels) : ISampleProvider
{
    private readonly ISampleProvider source = source;
    private readonly int channels = channels;
    private float[] mono = [];

    public WaveFormat WaveFormat { get; } = WaveFormat.CreateIeeeFloatWaveFormat(source.WaveFormat.SampleRate, channels);

    public int Read(float[] buffer, int offset, int count)
    {
        // count is interleaved samples. For example, 960 samples on 6 channels reads 160 mono
        // frames.
        var frames = count / channels;
        // The scratch buffer only grows and is reused across reads.
        if (mono.Length < frames) mono = new float[frames];
        var n = source.Read(mono, 0, frames);
        for (var i = 0; i < n; i++)
            for (var c = 0; c < channels; c++)
                buffer[offset + (i * channels) + c] = mono[i];
        // Frames read times channels; 0 once the source ends.
        return n * channels;
    }
}
