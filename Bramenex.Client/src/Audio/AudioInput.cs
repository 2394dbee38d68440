namespace Bramenex.Client.Audio;

// A microphone as the app sees it: the id a capture uses to pick the device, and the name shown for it.
public sealed record AudioInput(string Id, string Name);
