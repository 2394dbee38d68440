namespace Bramenex.Client.Audio;

/// <summary>
/// Interleaved device frames to mono. The average is the only honest mono — taking
/// one channel silently drops whatever cable or source is routed to the other.
/// </summary>
public static class Downmix
{
	/// <param name="mono">At least one sample per frame of the interleaved input.</param>
	public static void ToMono(ReadOnlySpan<float> interleaved, int channels, Span<float> mono)
	{
		// A partial trailing frame is ignored; channels must be positive, which
		// TakeConverter.Create ensures.
		int frames = interleaved.Length / channels;
		if (channels == 1)
		{
			interleaved[..frames].CopyTo(mono);
			return;
		}

		for (int frame = 0; frame < frames; frame++)
		{
			float sum = 0;
			var row = interleaved.Slice(frame * channels, channels);
			foreach (float sample in row)
				sum += sample;
			// Antiphase channels cancel: stereo 0.5 and -0.5 average to 0.
			mono[frame] = sum / channels;
		}
	}

	/// <summary>
	/// The file's samples are 16-bit signed PCM. Clamped rather than wrapped: a resampled
	/// sample can land just outside full scale on the filter’s ripple.
	/// </summary>
	/// <param name="into">At least one element for each of <paramref name="samples"/>.</param>
	public static void ToInt16(ReadOnlySpan<float> samples, Span<short> into)
	{
		for (int i = 0; i < samples.Length; i++)
		{
			// Scaling matches Decode's 32,768 for Int16; +1.0 becomes 32,768 and clamps to 32,767.
			double scaled = Math.Round(samples[i] * 32_768);
			into[i] = (short)Math.Clamp(scaled, short.MinValue, short.MaxValue);
		}
	}
}
