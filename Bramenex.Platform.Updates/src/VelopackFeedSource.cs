using Bramenex.Client.Updates;
using Velopack;
using Velopack.Sources;

namespace Bramenex.Platform.Updates;

/// <summary>
/// A Velopack feed over <see cref="UpdateFeedClient"/>: the release index of a channel plus
/// per-release packages.
/// </summary>
internal sealed class VelopackFeedSource : IUpdateSource
{
    // IUpdateSource.GetReleaseFeed has no cancellation parameter, so the check hands its token
    // over here. AsyncLocal, so concurrent checks each see their own token; unset, it is the
    // default token.
    private static readonly AsyncLocal<CancellationToken> checkToken = new();
    internal static CancellationToken CheckToken { get => checkToken.Value; set => checkToken.Value = value; }

    private readonly UpdateFeed feed;
    private readonly UpdateFeedClient client;

    public VelopackFeedSource(UpdateFeed feed, UpdateFeedClient client)
    {
        this.feed = feed;
        this.client = client;
    }

    /// <summary>
    /// Only the channel is used. The other arguments are ignored. Cancellation relies on the token
    /// that CheckAsync handed over.
    /// </summary>
    public async Task<VelopackAssetFeed> GetReleaseFeed(
        Velopack.Logging.IVelopackLogger logger, string appId, string? channel,
        Guid? stagingId = null, VelopackAsset? latestLocalRelease = null) =>
        VelopackAssetFeed.FromJson(await client.GetTextAsync(feed.ReleaseIndex(channel), CheckToken));

    /// <summary>
    /// Velopack passes its token here, so the download uses it directly. The expected size goes to
    /// the client along with the progress callback.
    /// </summary>
    public Task DownloadReleaseEntry(
        Velopack.Logging.IVelopackLogger logger, VelopackAsset releaseEntry, string localFile,
        Action<int>? progress, CancellationToken cancelToken = default) =>
        client.DownloadAsync(feed.Package(releaseEntry.FileName), localFile, releaseEntry.Size, progress, cancelToken);
}
