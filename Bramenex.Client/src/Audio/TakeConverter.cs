using System.Buffers.Binary;

namespace Bramenex.Client.Audio;

/// <summary>
/// Device packets to mono, then whatever rate the file is written at. Scratch is kept and
/// reused per packet rather than allocated on every call.
/// </summary>
public sealed class TakeConverter
{
	private readonly AudioFormat format;
	private readonly Resampler resampler;
	private float[] interleaved = [];
	private float[] mono = [];
	private short[] pcm = [];

	private TakeConverter(AudioFormat format)
	{
		this.format = format;
		resampler = new Resampler(format.SampleRate, Wav.SampleRate);
	}

	/// <returns>Null when the format’s rate, channels or sample kind is not one this client serves.</returns>
	public static TakeConverter? Create(AudioFormat format)
		=> format.SampleRate > 0 && format.Channels > 0 && format.BytesPerSample > 0 ? new(format) : null;

	/// <summary>The span stays valid until the next call; empty for a packet that held none.</summary>
	public ReadOnlySpan<short> Convert(ReadOnlySpan<byte> packet)
	{
		int bytes = format.BytesPerSample;
		// Bytes of an incomplete trailing frame are dropped, not carried to the next packet.
		// Stereo Int24 takes 6 bytes per frame, so 1,000 bytes give 166 frames and 4 are lost.
		int frames = packet.Length / (bytes * format.Channels), samples = frames * format.Channels;
		Grow(ref interleaved, samples);
		Grow(ref mono, frames);

		Decode(packet[..(samples * bytes)], interleaved.AsSpan(0, samples));
		Downmix.ToMono(interleaved.AsSpan(0, samples), format.Channels, mono.AsSpan(0, frames));
		// The returned span is the pcm scratch, overwritten by the next Convert or Flush; the
		// resampler keeps its state across packets.
		return ToPcm(resampler.Process(mono.AsSpan(0, frames)));
	}

	/// <summary>What the converter is still holding — call once, after the input has ended.</summary>
	public ReadOnlySpan<short> Flush() => ToPcm(resampler.Flush());

	private ReadOnlySpan<short> ToPcm(ReadOnlySpan<float> samples)
	{
		Grow(ref pcm, samples.Length);
		Downmix.ToInt16(samples, pcm.AsSpan(0, samples.Length));
		return pcm.AsSpan(0, samples.Length);
	}

	/// <summary>Little-endian (the format's byte order) to float, full scale to ±1.</summary>
	/// <remarks>24-bit is a packed three bytes, sign-extended by hand.</remarks>
	/// <param name="into">Exactly one element for each sample in <paramref name="bytes"/>.</param>
	private void Decode(ReadOnlySpan<byte> bytes, Span<float> into)
	{
		switch (format.Kind)
		{
			case SampleKind.Float32:
				for (int i = 0; i < into.Length; i++)
					into[i] = BinaryPrimitives.ReadSingleLittleEndian(bytes[(i * 4)..]);
				break;

			case SampleKind.Int16:
				for (int i = 0; i < into.Length; i++)
					into[i] = BinaryPrimitives.ReadInt16LittleEndian(bytes[(i * 2)..]) / 32_768f;
				break;

			case SampleKind.Int24:
				for (int i = 0; i < into.Length; i++)
				{
					var b = bytes[(i * 3)..];
					// Shifting left and then arithmetically right sign-extends bit 23: bytes 00 00
					// 80 give -8,388,608, which reads as -1.0.
					int value = (b[0] | b[1] << 8 | b[2] << 16) << 8 >> 8;
					into[i] = value / 8_388_608f;
				}
				break;

			case SampleKind.Int32:
				for (int i = 0; i < into.Length; i++)
					into[i] = BinaryPrimitives.ReadInt32LittleEndian(bytes[(i * 4)..]) / 2_147_483_648f;
				break;
		}
	}

	private static void Grow<T>(ref T[] array, int size)
	{
		if (array.Length < size)
			array = new T[Math.Max(size, array.Length * 2)];
	}
}
