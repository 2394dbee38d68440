namespace Bramenex.Client.Updates;

/// <summary>
/// Where the updater stands, with the release it concerns. <paramref name="Percent"/> is how far a download has come.
/// </summary>
public sealed record UpdateState(UpdateStatus Status, string? Version = null, int Percent = 0);
