namespace Bramenex.Client.Audio;

/// <summary>How the microphone delivers each sample: the width and the meaning.</summary>
public enum SampleKind
{
    /// <summary>Not recognised.</summary>
    Unknown,
    /// <summary>
    /// Unknown sits at zero, so an unset SampleKind never reads as Float32.
    /// </summary>
    Float32,
    Int16,
    Int24,
    Int32
}
