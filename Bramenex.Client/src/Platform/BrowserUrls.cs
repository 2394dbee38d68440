using System;

namespace Bramenex.Client.Platform;

/// <summary>
/// The check a URL passes before it is opened in the browser.
///
/// An address is opened only when it is an absolute https URL, or an http URL
/// to this machine, and <see cref="Parse"/> is what says so, for everyone.
/// </summary>
public static class BrowserUrls
{
    /// <summary>
    /// An absolute URL the browser can be asked to open: https, or http to
    /// the loopback address or localhost.
    /// </summary>
    public static bool Opens(Uri url) =>
        url.IsAbsoluteUri
        && (url.Scheme == Uri.UriSchemeHttps
            || url.Scheme == Uri.UriSchemeHttp
                && url.Host is "127.0.0.1" or "[::1]" or "::1" or "localhost");

    /// <summary>The address as a URL to open, or null.</summary>
    public static Uri Parse(string text) =>
        Uri.TryCreate(text, UriKind.Absolute, out var url) && Opens(url) ? url : null;
}
