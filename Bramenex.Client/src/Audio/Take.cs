namespace Bramenex.Client.Audio;

/// <summary>
/// One recording, written through for a crash to find — or a take that is not written
/// at all (<see cref="Path"/> null), where only the level and the elapsed time are reported.
/// Without a report the level is never computed at all.
/// </summary>
/// <remarks>
/// <see cref="sync"/> orders packets arriving through <see cref="Process"/> with <see cref="Finish"/>.
/// </remarks>
public sealed class Take
{
	private readonly WavWriter? file;
	private readonly TakeConverter converter;
	private readonly Action<float, double>? report;
	private uint heard, reported, flushed;
	private bool closed;
	private readonly Lock sync = new();

	/// <exception cref="ArgumentException">The hardware's format is not served.</exception>
	public Take(string? path, AudioFormat format, Action<float, double>? report = null)
	{
		// The converter is built before the file, so an unserved format throws without leaving an
		// empty file behind.
		var converter = TakeConverter.Create(format)
			?? throw new ArgumentException("no audio format", nameof(format));
		file = path is null ? null : WavWriter.Create(path);
		this.converter = converter;
		this.report = report;
	}

	/// <summary>The file's path, or null for a take that is not written.</summary>
	public string? Path => file?.Path;

	public void Process(ReadOnlySpan<byte> packet)
	{
		float level;
		double seconds;
		using (sync.EnterScope())
		{
			if (closed)
				return;

			var pcm = converter.Convert(packet);
			heard += (uint)pcm.Length;
			// A failing write loses audio but keeps the level and the time reported.
			try
			{
				file?.Append(pcm);
				// The header is rewritten about once per second of audio, which bounds what a
				// crash loses.
				if (file is not null && file.Frames - flushed >= Wav.SampleRate)
				{
					flushed = file.Frames;
					file.Flush();
				}
			}
			catch (IOException)
			{
			}

			seconds = file?.Seconds ?? heard / (double)Wav.SampleRate;

			// the level is reported every tenth of a second, never for every packet
			if (report is null || heard - reported < Wav.SampleRate / 10)
				return;
			reported = heard;
			// Measured over this packet alone, not the whole tenth of a second.
			level = Wav.Level(pcm);
		}

		// outside the scope: the handler must not run under this lock
		report.Invoke(level, seconds);
	}

	/// <summary>The converter's tail goes out first; the header is finalised last.</summary>
	/// <returns>The file as written, or null for a take that was not written.</returns>
	public (string Path, double Seconds)? Finish()
	{
		using (sync.EnterScope())
		{
			if (!closed && file is not null)
			{
				// Packets waiting behind the lock find closed set and are ignored.
				closed = true;
				try
				{
					file.Append(converter.Flush());
				}
				catch (IOException)
				{
				}
				file.Dispose();
			}
			closed = true;
			return file?.Path is { } path ? (path, file.Seconds) : null;
		}
	}
}
