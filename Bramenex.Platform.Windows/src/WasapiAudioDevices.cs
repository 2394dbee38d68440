using Bramenex.Client.Audio;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace Bramenex.Platform.Windows;

/// <summary>The active capture endpoints, as WASAPI lists them; hot-plug and default changes
/// arrive through <see cref="IMMNotificationClient"/>.</summary>
public sealed class WasapiAudioDevices : IAudioDevices, IMMNotificationClient, IDisposable
{
    private readonly MMDeviceEnumerator enumerator = new();

    public WasapiAudioDevices() => enumerator.RegisterEndpointNotificationCallback(this);

    public event Action? Changed;

    /// <summary>An endpoint left (unplugged, disabled): its id, so a take on it can stop.</summary>
    public event Action<string>? Lost;

    public IReadOnlyList<AudioInput> Inputs()
    {
        var inputs = new List<AudioInput>();
        foreach (var device in enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active))
            using (device) inputs.Add(new AudioInput(device.ID, device.FriendlyName));
        return inputs;
    }

    public string? DefaultInputId()
    {
        if (!enumerator.HasDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia)) return null;
        using var device = enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia);
        return device.ID;
    }

    // The callbacks run on an audio worker thread that holds a lock meanwhile: they only pass
    // the news on and never call back into the device list.
    void IMMNotificationClient.OnDeviceStateChanged(string deviceId, DeviceState newState)
    {
        if (newState == DeviceState.Active) Changed?.Invoke();
        else Gone(deviceId);
    }

    void IMMNotificationClient.OnDeviceAdded(string pwstrDeviceId) => Changed?.Invoke();

    void IMMNotificationClient.OnDeviceRemoved(string deviceId) => Gone(deviceId);

    void IMMNotificationClient.OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
    {
        if (flow == DataFlow.Capture) Changed?.Invoke();
    }

    // A name or icon changing is not a device coming or going.
    void IMMNotificationClient.OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key) { }

    private void Gone(string id)
    {
        Lost?.Invoke(id);
        Changed?.Invoke();
    }

    public void Dispose()
    {
        enumerator.UnregisterEndpointNotificationCallback(this);
        enumerator.Dispose();
    }
}
