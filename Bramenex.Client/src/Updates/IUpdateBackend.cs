namespace Bramenex.Client.Updates;

/// <summary>The installer-specific half of updating: find, fetch and switch to a build.</summary>
public interface IUpdateBackend
{
    bool IsInstalled { get; }
    string CurrentVersion { get; }

    /// <summary>A build already downloaded and waiting on a restart, if any.</summary>
    UpdateOffer PendingRestart { get; }

    Task<UpdateOffer> CheckAsync(CancellationToken ct);
    /// <summary>
    /// Takes the offer that CheckAsync returned, which ApplyAndRestart then takes too.
    /// </summary>
    Task DownloadAsync(UpdateOffer offer, Action<int> progress, CancellationToken ct);
    void ApplyAndRestart(UpdateOffer offer, bool silent, string[] restartArgs);
}
