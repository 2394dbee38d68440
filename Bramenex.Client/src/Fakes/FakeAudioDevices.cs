using Bramenex.Client.Audio;

namespace Bramenex.Client.Fakes;

// A test machine: one USB and one built-in input, the first as default. Set swaps
// the list and raises Changed, the way a hot-plug would.
public sealed class FakeAudioDevices : IAudioDevices
{
    IReadOnlyList<AudioInput> inputs;
    string defaultId;

    public FakeAudioDevices(IReadOnlyList<AudioInput> inputs = null, string defaultId = null)
    {
        this.inputs = inputs ??
        [
            new("fake:usb", "USB-Raummikrofon"),
            new("fake:builtin", "Mikrofon (eingebaut)"),
        ];
        // An empty list leaves no default id (null).
        this.defaultId = defaultId ?? this.inputs.FirstOrDefault()?.Id;
    }

    public IReadOnlyList<AudioInput> Inputs() => inputs;
    public string DefaultInputId() => defaultId;

    public event Action Changed;

    // Test driver: a hot-plug or a default switch arrives, and the handler re-reads.
    public void Set(IReadOnlyList<AudioInput> now, string defaultInput)
    {
        // Both fields change before Changed fires, so a handler re-reading sees the new list and
        // default together. The event runs on the caller's thread.
        inputs = now; defaultId = defaultInput;
        Changed?.Invoke();
    }
}
