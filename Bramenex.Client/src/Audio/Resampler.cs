namespace Bramenex.Client.Audio;

/// <summary>
/// Windowed-sinc resampling for dictation's short takes: the file is written at 16 kHz, the
/// devices run at 44.1 or 48. The ratio is arbitrary, and the filter narrows when
/// downsampling so nothing that would fold back down survives.
/// </summary>
/// <remarks>
/// The window reaches back and forward across packet seams instead of restarting there;
/// samples no output needs any more are dropped, and Flush releases the last samples
/// Process could not yet weight fairly.
/// </remarks>
public sealed class Resampler
{
	private const int ZeroCrossings = 16;
	private const int TableSteps = 512;

	private readonly double step;
	private readonly int half;
	private readonly float[] kernel;
	private readonly bool passThrough;

	private float[] buffer;
	private int count;
	private long first;
	private double next;
	private long received, emitted;
	private float[] output = new float[4096];

	/// <summary>Input and output rate in hertz.</summary>
	public Resampler(int fromRate, int toRate)
	{
		if (fromRate <= 0 || toRate <= 0)
			throw new ArgumentOutOfRangeException(nameof(fromRate));

		passThrough = fromRate == toRate;
		step = (double)fromRate / toRate;
		// Cutoff in cycles per input sample: half the lower rate, less 8% for the transition band.
		// For 48 kHz to 16 kHz that is 0.5 × 1/3 × 0.92 ≈ 0.153.
		double cutoff = 0.5 * Math.Min(1.0, (double)toRate / fromRate) * 0.92;
		// Half width in input samples, enough for sixteen zero crossings each side; at 48 kHz it
		// is ceil(16 / 0.307) = 53.
		half = (int)Math.Ceiling(ZeroCrossings / (2.0 * cutoff));

		// a Blackman-windowed sinc, tabulated over the window's half width
		kernel = new float[half * TableSteps + 2];
		for (int i = 0; i < kernel.Length; i++)
		{
			double t = i / (double)TableSteps;
			// Entries at or past half stay zero, including the two spares that Sample reads when a
			// tap lies exactly half away.
			if (t >= half)
				break;
			double x = 2 * cutoff * t;
			double sinc = x == 0 ? 1 : Math.Sin(Math.PI * x) / (Math.PI * x);
			double f = (t / half + 1) / 2, window = 0.42 - 0.5 * Math.Cos(2 * Math.PI * f) + 0.08 * Math.Cos(4 * Math.PI * f);
			// Scaled by 2 × cutoff so the weights sum to about one and the passband keeps its
			// level.
			kernel[i] = (float)(2 * cutoff * sinc * window);
		}

		buffer = new float[Math.Max(4096, 4 * half)];
		// Half a window of zeros precedes the first input; first = -half maps input index i to
		// buffer[i - first].
		count = half;
		first = -half;
	}

	/// <summary>Converts a packet of input; the span stays valid until the next call.</summary>
	public ReadOnlySpan<float> Process(ReadOnlySpan<float> input)
	{
		received += input.Length;
		if (passThrough)
		{
			emitted += input.Length;
			return input;
		}
		Append(input);
		return Produce(received);
	}

	/// <summary>The signal's tail, its position within the last half window taken fairly.</summary>
	public ReadOnlySpan<float> Flush()
	{
		if (passThrough)
			return ReadOnlySpan<float>.Empty;

		// silence past the end gives the last outputs their full window; the count of
		// outputs is capped at what the input's length implies
		Span<float> silence = stackalloc float[Math.Min(half + 2, 1024)];
		for (int left = half + 2; left > 0; left -= silence.Length)
			Append(silence[..Math.Min(silence.Length, left)]);
		long end = (long)Math.Ceiling(received / step);
		// The tail is capped at ceil(received / step) outputs, so 48,000 inputs at 48 kHz give
		// exactly 16,000.
		return Produce(received + half + 2, end - emitted);
	}

	private void Append(ReadOnlySpan<float> input)
	{
		if (count + input.Length > buffer.Length)
			Array.Resize(ref buffer, Math.Max(buffer.Length * 2, count + input.Length));
		input.CopyTo(buffer.AsSpan(count));
		count += input.Length;
	}

	private ReadOnlySpan<float> Produce(long available, long limit = long.MaxValue)
	{
		int made = 0;
		// The last tap of an output is floor(next) + half, so the output waits until that input
		// has arrived.
		while (made < limit && Math.Floor(next) + half < available)
		{
			if (made == output.Length)
				Array.Resize(ref output, output.Length * 2);
			output[made++] = Sample(next);
			next += step;
		}
		emitted += made;

		// what no longer falls under any of the remaining outputs
		int discard = (int)Math.Clamp((long)Math.Floor(next) - half - first, 0, count);
		if (discard > 0)
		{
			buffer.AsSpan(discard, count - discard).CopyTo(buffer);
			count -= discard;
			first += discard;
		}
		return output.AsSpan(0, made);
	}

	private float Sample(double at)
	{
		long from = (long)Math.Ceiling(at - half), to = (long)Math.Floor(at + half);
		double acc = 0;
		for (long i = from; i <= to; i++)
		{
			double x = Math.Abs(at - i) * TableSteps;
			int index = (int)x;
			float weight = kernel[index] + (kernel[index + 1] - kernel[index]) * (float)(x - index);
			acc += buffer[i - first] * weight;
		}
		return (float)acc;
	}
}
