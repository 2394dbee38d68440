namespace Bramenex.Client.Audio;

/// <summary>What a take was saved as and how long it ran.</summary>
public sealed record RecordedTake(string Path, double Seconds);
