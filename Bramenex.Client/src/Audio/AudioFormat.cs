namespace Bramenex.Client.Audio;

/// <summary>
/// How the device delivers its samples: rate, interleaved channel count and sample layout.
/// </summary>
public sealed record AudioFormat(int SampleRate, int Channels, SampleKind Kind)
{
	/// <summary>
	/// Zero for a layout that is not served, which makes <see cref="TakeConverter.Create"/>
	/// refuse the format.
	/// </summary>
	public int BytesPerSample => Kind switch
	{
		SampleKind.Float32 or SampleKind.Int32 => 4,
		SampleKind.Int24 => 3,
		SampleKind.Int16 => sizeof(short),
		_ => 0
	};
}
