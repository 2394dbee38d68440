using Bramenex.Client.Updates;
using Velopack;
using Velopack.Sources;

namespace Bramenex.Platform.Updates;

/// <summary>
/// <see cref="IUpdateBackend"/> on Velopack.
/// <para>
/// The <see cref="UpdateInfo"/> of a check, or the <see cref="VelopackAsset"/> pending a restart,
/// travels as <see cref="UpdateOffer.Handle"/> — an opaque handle, read back only here.
/// </para>
/// </summary>
public sealed class VelopackUpdateBackend : IUpdateBackend
{
    private readonly UpdateManager manager;

    public VelopackUpdateBackend(UpdateFeed feed, HttpClient http) =>
        manager = new UpdateManager(new VelopackFeedSource(feed, new UpdateFeedClient(http)));

    public bool IsInstalled => manager.IsInstalled;

    /// <summary>
    /// Outside an installed app this is null, whatever version the manager might report.
    /// </summary>
    public string? CurrentVersion => manager.IsInstalled ? manager.CurrentVersion?.ToString() : null;

    /// <summary>
    /// A release already downloaded and waiting for a restart. Its asset becomes the handle, which
    /// ApplyAndRestart accepts as well as an UpdateInfo.
    /// </summary>
    public UpdateOffer? PendingRestart =>
        manager.IsInstalled && manager.UpdatePendingRestart is { } asset
            ? new UpdateOffer(asset.Version.ToString()) { Handle = asset }
            : null;

    public async Task<UpdateOffer?> CheckAsync(CancellationToken ct)
    {
        // Velopack fetches the feed through our source but passes it no token, so the source
        // reads this one (VelopackFeedSource.CheckToken).
        VelopackFeedSource.CheckToken = ct;

        // CheckForUpdatesAsync takes no token either; WaitAsync stops waiting once `ct` is cancelled.
        var update = await manager.CheckForUpdatesAsync().WaitAsync(ct);
        // Velopack returns null when no newer release exists. Otherwise the offer carries the
        // target full release's version.
        return update is null
            ? null
            : new UpdateOffer(update.TargetFullRelease.Version.ToString()) { Handle = update };
    }

    /// <summary>
    /// The handle must be the UpdateInfo from CheckAsync. An offer from PendingRestart holds a
    /// VelopackAsset, and this cast throws InvalidCastException for it.
    /// </summary>
    public Task DownloadAsync(UpdateOffer offer, Action<int>? progress, CancellationToken ct) =>
        manager.DownloadUpdatesAsync((UpdateInfo)offer.Handle, progress, ct);

    public void ApplyAndRestart(UpdateOffer offer, bool silent, string[] restartArgs)
    {
        // Both handle shapes resolve to the asset to apply. Any other handle is rejected before
        // Velopack is asked to do anything.
        var asset = offer.Handle switch
        {
            UpdateInfo info => info.TargetFullRelease,
            VelopackAsset a => a,
            _ => throw new ArgumentException("not an offer of this backend", nameof(offer)),
        };

        // Velopack waits for this process to exit, applies the release and restarts the app
        // with restartArgs.
        manager.WaitExitThenApplyUpdates(asset, silent, true, restartArgs);
    }
}
