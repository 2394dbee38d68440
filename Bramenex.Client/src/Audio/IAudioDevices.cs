namespace Bramenex.Client.Audio;

/// <summary>Microphones this PC has, as the OS lists them.</summary>
public interface IAudioDevices
{
    IReadOnlyList<AudioInput> Inputs();
    /// <summary>
    /// Nullable, so a caller must handle the OS naming no default input.
    /// </summary>
    string? DefaultInputId();

    /// <summary>Raised when devices change, so the list is asked for again rather than believed.</summary>
    event Action Changed;
}
