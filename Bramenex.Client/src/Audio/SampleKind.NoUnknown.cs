namespace Bramenex.Client.Audio;

/// <summary>
/// The sample layouts the client can convert from a device's packets.
/// </summary>
public enum SampleKind
{
	/// <summary>
	/// A new member needs a size in BytesPerSample and a case in Decode.
	/// </summary>
	Float32,
	Int32,
	Int24,
	Int16,
}
