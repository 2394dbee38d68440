namespace Bramenex.Client.Updates;

/// <summary>
/// What a check found: the release, and whatever the backend needs to fetch it later. Checking and downloading are two steps,
/// so what the first step knew has to be kept for the second, since a feed may have published a new release in between.
/// </summary>
public sealed record UpdateOffer(string Version)
{
    /// <summary>
    /// Opaque here: only the backend gives it meaning, and the service passes the whole offer back
    /// to it.
    /// </summary>
    public object? Handle { get; init; }
}
