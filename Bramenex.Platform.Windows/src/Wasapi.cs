using Bramenex.Client.Audio;
using NAudio.Dmo;
using NAudio.Wave;

namespace Bramenex.Platform.Windows;

/// <summary>What WASAPI hands over, in the client's terms: a device's sample layout, and why
/// a capture would not start.</summary>
internal static class Wasapi
{
    private const int E_ACCESSDENIED = unchecked((int)0x80070005);
    private const int E_NOTFOUND = unchecked((int)0x80070490);
    private const int AUDCLNT_E_DEVICE_INVALIDATED = unchecked((int)0x88890004);

    /// <summary>PCM and float, plain or in an extensible header. A layout the client does not
    /// convert comes back with no rate, which <see cref="Take"/> refuses.</summary>
    public static AudioFormat FormatOf(WaveFormat format)
    {
        var encoding = format is WaveFormatExtensible extensible
            ? extensible.SubFormat == AudioMediaSubtypes.MEDIASUBTYPE_IEEE_FLOAT ? WaveFormatEncoding.IeeeFloat
              : extensible.SubFormat == AudioMediaSubtypes.MEDIASUBTYPE_PCM ? WaveFormatEncoding.Pcm
              : WaveFormatEncoding.Unknown
            : format.Encoding;
        // By container size: 24 valid bits in a 32-bit container read as Int32.
        SampleKind? kind = (encoding, format.BitsPerSample) switch
        {
            (WaveFormatEncoding.IeeeFloat, 32) => SampleKind.Float32,
            (WaveFormatEncoding.Pcm, 16) => SampleKind.Int16,
            (WaveFormatEncoding.Pcm, 24) => SampleKind.Int24,
            (WaveFormatEncoding.Pcm, 32) => SampleKind.Int32,
            _ => null,
        };
        return kind is { } k
            ? new AudioFormat(format.SampleRate, format.Channels, k)
            : new AudioFormat(0, format.Channels, SampleKind.Float32);
    }

    /// <summary>A failed open's HRESULT: access denied is the microphone privacy setting, a
    /// device that is gone or invalidated is no input; anything else failed.</summary>
    public static RecorderTrouble TroubleOf(int hresult) => hresult switch
    {
        E_ACCESSDENIED => RecorderTrouble.Denied,
        E_NOTFOUND or AUDCLNT_E_DEVICE_INVALIDATED => RecorderTrouble.NoInput,
        _ => RecorderTrouble.Failed,
    };
}
