using System.Buffers.Binary;

namespace Bramenex.Client.Audio;

/// <summary>
/// Sequential 16 kHz mono WAV: the converter’s output appended under a header whose
/// sizes are only known from the samples themselves, so they are written twice — a
/// placeholder up front and the real lengths once the take is flushed. Data written
/// since the last flush is lost with a crash, not the file.
/// </summary>
public sealed class WavWriter : IDisposable
{
	/// <summary>
	/// Kept well inside what the header’s 32-bit chunk sizes carry, so this is a backstop,
	/// not a boundary anyone should hit; past it Append stops rather than wrap, because a
	/// file whose sizes lie is worse than a short one.
	/// </summary>
	private const uint MaxFrames = 2_146_483_647;

	private readonly FileStream stream;
	private bool closed;
	private byte[] bytes = [];

	private WavWriter(FileStream stream) => this.stream = stream;

	public string Path => stream.Name;

	/// <summary>Samples written since the beginning of the file.</summary>
	public uint Frames { get; private set; }

	public double Seconds => Frames / (double)Wav.SampleRate;

	/// <summary>Creates the file; the caller owns its lifetime once a recording ends.</summary>
	public static WavWriter Create(string path)
	{
		// owner-only on unix: the file holds speech
		var options = new FileStreamOptions
		{
			Mode = FileMode.CreateNew,
			Access = FileAccess.Write,
			Share = FileShare.Read,
		};
		if (!OperatingSystem.IsWindows())
			options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;

		// CreateNew throws if the file exists, so an earlier take is never overwritten.
		var stream = new FileStream(path, options);
		try
		{
			// This is a valid header with zero lengths, so a crash before the first Flush leaves a
			// file that reads as empty.
			stream.Write(Wav.Header(0));
		}
		catch
		{
			stream.Dispose();
			throw;
		}
		return new WavWriter(stream);
	}

	/// <summary>Buffered; Flush or Close makes them durable.</summary>
	public void Append(ReadOnlySpan<short> samples)
	{
		// A packet that would cross MaxFrames is dropped whole; at 16 kHz the cap is about 37
		// hours.
		if (closed || samples.IsEmpty || Frames + (uint)samples.Length > MaxFrames)
			return;

		int size = samples.Length * sizeof(short);
		if (bytes.Length < size)
			bytes = new byte[Math.Max(size, bytes.Length * 2)];
		for (int i = 0; i < samples.Length; i++)
			BinaryPrimitives.WriteInt16LittleEndian(bytes.AsSpan(i * sizeof(short)), samples[i]);

		stream.Write(bytes, 0, size);
		Frames += (uint)samples.Length;
	}

	/// <summary>
	/// Rewrites the header with the sizes so far and returns the stream to its end.
	/// </summary>
	public void Flush()
	{
		if (closed)
			return;
		stream.Position = 0;
		stream.Write(Wav.Header(Frames * (uint)sizeof(short)));
		// Back to the end, so the next Append continues after the data rather than over it.
		stream.Seek(0, SeekOrigin.End);
		stream.Flush();
	}

	/// <summary>Finalises the header and releases the file.</summary>
	public void Close()
	{
		if (closed)
			return;
		// closed is set even when Flush throws, so Dispose after a failed Close does not try
		// again.
		try { Flush(); }
		finally { closed = true; stream.Dispose(); }
	}

	public void Dispose()
	{
		// a take that cannot be finalised has lost its last stretch; no one to report to
		try
		{
			Close();
		}
		catch (IOException)
		{
		}
	}
}
