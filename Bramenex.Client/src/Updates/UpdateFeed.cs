using System;
using System.Collections.Generic;
using System.Linq;

namespace Bramenex.Client.Updates;

/// <summary>
/// Where an auto-update should look: a plain folder of static files, served by any web server. There is no feed server, no
/// database, and no account; whoever can put files into that folder has published. The location comes from
/// `BRAMENEX_UPDATE_FEED_URL`, else `BramenexUpdateFeedUrl` from the build's metadata, else it is off.
/// </summary>
public sealed class UpdateFeed
{
    /// <summary>Naming the folder for one run or one shell, overriding the build's setting.</summary>
    public const string EnvironmentVariable = "BRAMENEX_UPDATE_FEED_URL";

    /// <summary>Names the folder in metadata, where a distribution finds it without an environment variable.</summary>
    public const string MetadataKey = "BramenexUpdateFeedUrl";

    /// <summary>
    /// Only Parse constructs a feed, so every BaseUri has passed its checks and ends in a slash.
    /// </summary>
    private UpdateFeed(Uri baseUri) => BaseUri = baseUri;

    /// <summary>The folder, as a URI ending in a slash so a relative name joins onto its last segment.</summary>
    public Uri BaseUri { get; }

    /// <summary>
    /// Where an auto-update should look, from a place already read: <paramref name="environment"/> naming the folder for one
    /// run outranks <paramref name="buildTime"/>, the build's setting. Neither set, or a value that does not parse, leaves
    /// updates off, since asking a folder one did not choose would be worse than none.
    /// </summary>
    public static UpdateFeed? Resolve(string? buildTime, IReadOnlyDictionary<string, string> environment)
        => environment.TryGetValue(EnvironmentVariable, out var value) ? Parse(value) : Parse(buildTime);

    /// <summary>A feed from the folder's address: <c>https</c>, or <c>http</c> aimed at a loopback host only, since anything
    /// else could hand over a package that executes as the user; and no query, fragment or user info, which a folder of files
    /// has no need for. A trailing slash is added where missing, so every file resolves inside the folder. <c>null</c>, when
    /// anything is wrong with it.</summary>
    public static UpdateFeed? Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }
        // The value is trimmed first, so one read from a shell or file with stray spaces still
        // parses.
        if (!Uri.TryCreate(text.Trim(), UriKind.Absolute, out var uri))
        {
            return null;
        }
        var secure = uri.Scheme == Uri.UriSchemeHttps;
        // Plain http is allowed only when the host is loopback, as for a local test server. Plain
        // http to any other host is refused.
        var loopback = uri.Scheme == Uri.UriSchemeHttp && uri.IsLoopback;
        if (!secure && !loopback)
        {
            return null;
        }
        if (uri.Query.Length > 0 || uri.Fragment.Length > 0 || uri.UserInfo.Length > 0)
        {
            return null;
        }
        var path = uri.AbsolutePath.EndsWith('/') ? uri.AbsolutePath : uri.AbsolutePath + "/";
        // UriBuilder keeps scheme, host and port and replaces only the path. Query, fragment and
        // user info are already known to be empty.
        return new UpdateFeed(new UriBuilder(uri) { Path = path }.Uri);
    }

    /// <summary>The index of one channel.</summary>
    public Uri ReleaseIndex(string channel)
    {
        if (!IsPlainName(channel))
        {
            throw new ArgumentException("not a channel name", nameof(channel));
        }
        // For example, channel "stable" gives "releases.stable.json" inside the folder.
        return new Uri(BaseUri, "releases." + channel + ".json");
    }

    /// <summary>A package the index names: a plain file name, never a path, however the index is worded.</summary>
    public Uri Package(string fileName)
    {
        if (!IsPlainName(fileName))
        {
            throw new ArgumentException("not a plain file name", nameof(fileName));
        }
        // Escaping turns '+' into %2B, so a server cannot read it as a space.
        return new Uri(BaseUri, Uri.EscapeDataString(fileName));
    }

    /// <summary>
    /// Leaving out '/', '\', ':' and '%' keeps a name from leaving the folder or becoming absolute.
    /// "." and ".." are refused because they resolve to the folder itself or its parent. Names are
    /// 1 to 200 characters.
    /// </summary>
    private static bool IsPlainName(string name)
        => name.Length is > 0 and <= 200 && name is not "." and not ".." && name.All(c =>
            char.IsAsciiLetterOrDigit(c) || c is '.' or '_' or '-' or '+');
}
