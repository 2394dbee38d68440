using System.Buffers.Binary;
using System.Globalization;

namespace Bramenex.Client.Audio;

/// <summary>
/// The canonical little-endian WAV header — format 1, mono, 16 kHz, 16-bit, written
/// directly rather than through a library for forty-four bytes.
/// </summary>
public static class Wav
{
	/// <summary>The rate takes are written at; capture resamples to it whatever the device offers.</summary>
	public const int SampleRate = 16000;

	/// <summary>Placeholder while recording; patched to real lengths at finalisation.</summary>
	public static byte[] Header(uint dataBytes)
	{
		var header = new byte[44];
		var span = header.AsSpan();
		// the two values that are not fixed are the lengths of the file
		"RIFF"u8.CopyTo(span);
		// The RIFF size counts everything after its own eight bytes: 36 header bytes plus the
		// data.
		BinaryPrimitives.WriteUInt32LittleEndian(span[4..], 36 + dataBytes);
		"WAVEfmt "u8.CopyTo(span[8..]);
		BinaryPrimitives.WriteUInt32LittleEndian(span[16..], 16);
		BinaryPrimitives.WriteUInt16LittleEndian(span[20..], 1);
		BinaryPrimitives.WriteUInt16LittleEndian(span[22..], 1);
		// Must match SampleRate; the byte rate is 16,000 × 2 = 32,000 and a block is two bytes.
		BinaryPrimitives.WriteUInt32LittleEndian(span[24..], SampleRate);
		BinaryPrimitives.WriteUInt32LittleEndian(span[28..], SampleRate * 2);
		BinaryPrimitives.WriteUInt16LittleEndian(span[32..], 2);
		BinaryPrimitives.WriteUInt16LittleEndian(span[34..], 16);
		"data"u8.CopyTo(span[36..]);
		BinaryPrimitives.WriteUInt32LittleEndian(span[40..], dataBytes);
		return header;
	}

	/// <returns>
	/// Decibels relative to full scale mapped onto 0..1 at a fixed 60 dB floor — anything
	/// at or below -60 dBFS reads as 0.
	/// </returns>
	public static float Level(ReadOnlySpan<short> samples)
	{
		if (samples.IsEmpty)
			return 0;

		double squared = 0;
		foreach (short sample in samples)
			squared += (double)sample * sample;
		double rms = Math.Sqrt(squared / samples.Length) / 32_768;
		// Only all-zero samples reach this, since log10 of zero is negative infinity.
		if (rms <= 0)
			return 0;
		// An RMS of 0.1 is -20 dBFS and reads as (-20 + 60) / 60 ≈ 0.67.
		return (float)Math.Clamp((20 * Math.Log10(rms) + 60) / 60, 0, 1);
	}

	/// <summary>The file name for a take, stamped with the UTC time to the millisecond, so two takes
	/// within one second do not collide.</summary>
	public static string TakeName(DateTimeOffset now)
		=> "aufnahme-" + now.UtcDateTime.ToString("yyyy-MM-dd'T'HHmmss.fff'Z'", CultureInfo.InvariantCulture) + ".wav";
}
