using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Bramenex.Client.Updates;

/// <summary>
/// The feed is a plain folder: one request a check and a package, each a file served as bytes. No API key, no cookie, no
/// header naming a user: there is no account behind it. Not the backend's client, whose cookies, deadlines and error mapping
/// answer to that service alone.
/// </summary>
public sealed class UpdateFeedClient
{
    /// <summary>Names this client to a server's own logs, and to anything in between that keeps them.</summary>
    public const string UserAgent = "Bramenex";

    /// <summary>What an index may cost. Indexes are a few kilobytes; a feed answering with, or being read as, more than
    /// this is not one, and is refused rather than buffered.</summary>
    public const int MaxIndexBytes = 4 * 1024 * 1024;

    private readonly HttpClient http;

    public UpdateFeedClient(HttpClient http) => this.http = http;

    /// <summary>The dedicated client. No cookies, since none of this runs against a backend; redirects are followed, so a
    /// feed may live behind a moved address or a mirror; the deadlines are per request, because an index answers in seconds
    /// and a package does not.</summary>
    public static HttpClient CreateHttpClient()
    {
        // With no decompression, the bytes counted against a cap are the bytes sent, so a
        // compressed body cannot grow past the cap after the check. Redirects are limited to three
        // hops.
        var handler = new SocketsHttpHandler
        {
            UseCookies = false,
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 3,
            AutomaticDecompression = DecompressionMethods.None,
        };
        // The client-wide timeout is off because each call sets its own deadline: 30 seconds for
        // an index, only the caller's token for a package.
        return new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
    }

    /// <summary>One small file, for an index. A redirect to plain http is refused, since an index names package hashes, and
    /// one an attacker can rewrite supplies its own.</summary>
    public async Task<string> GetTextAsync(Uri uri, CancellationToken ct)
    {
        // An already cancelled call stops before it creates a timer or sends a request.
        ct.ThrowIfCancellationRequested();
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // The same token is passed to the copy, so the 30 seconds cover the headers and the whole
        // body.
        timeout.CancelAfter(TimeSpan.FromSeconds(30));
        using var request = Request(uri);
        // Reading only the headers leaves the body unbuffered until its length has been checked
        // against the cap.
        using var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timeout.Token)
            .ConfigureAwait(false);
        EnsureFeedAnswer(response, uri);
        using var answer = new MemoryStream();
        await CopyCappedAsync(response, answer, MaxIndexBytes, _ => { }, timeout.Token).ConfigureAwait(false);
        // GetBuffer avoids a copy, but the buffer may be longer than the content, so Length bounds
        // it. The cast fits because MaxIndexBytes fits an int.
        return Encoding.UTF8.GetString(answer.GetBuffer(), 0, (int)answer.Length);
    }

    /// <summary>A package to a file, reporting 0 to 100 as the bytes arrive. A body larger than the index names is refused,
    /// and the file it began is deleted.</summary>
    public async Task DownloadAsync(Uri uri, string target, long size, Action<int> progress, CancellationToken ct)
    {
        // A size of zero or less would make any non-empty body exceed the cap, and the percentage
        // would divide by zero.
        if (size <= 0)
        {
            throw new InvalidDataException("the index states no size for the package");
        }
        using var request = Request(uri);
        using var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct)
            .ConfigureAwait(false);
        EnsureFeedAnswer(response, uri);
        try
        {
            // FileMode.Create truncates any file already at target.
            await using var file = new FileStream(target, FileMode.Create, FileAccess.Write, FileShare.None, 81920, useAsync: true);
            var last = -1;
            await CopyCappedAsync(response, file, size, done =>
            {
                // For example, 50 MB done of 200 MB gives 25. The callback fires only when the
                // whole percent changes.
                var percent = (int)Math.Clamp(done * 100 / size, 0, 100);
                if (percent != last)
                {
                    progress(last = percent);
                }
            }, ct).ConfigureAwait(false);
            // After the copy, 100 is reported exactly once, even if the body ended before size
            // bytes arrived.
            if (last != 100)
            {
                progress(100);
            }
        }
        catch (InvalidDataException)
        {
            // Only the size refusal deletes the file; cancellation and network errors propagate
            // without reaching this handler.
            File.Delete(target);
            throw;
        }
    }

    /// <summary>Copies an answer, never past <paramref name="max"/>. The length it states up front is checked the same way:
    /// a folder one chose to point at is trusted, but not so far a wrong index can fill a disk.</summary>
    private static async Task CopyCappedAsync(HttpResponseMessage response, Stream into, long max, Action<long> copied, CancellationToken ct)
    {
        // An answer with no stated length compares false here, so it is limited only while
        // reading.
        if (response.Content.Headers.ContentLength > max)
        {
            throw new InvalidDataException("the feed's answer is larger than allowed");
        }
        await using var source = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
        var buffer = new byte[81920];
        long done = 0;
        int read;
        while ((read = await source.ReadAsync(buffer, ct).ConfigureAwait(false)) > 0)
        {
            done += read;
            // The total is checked before writing, so never more than max bytes reach the target.
            if (done > max)
            {
                throw new InvalidDataException("the feed's answer is larger than allowed");
            }
            await into.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
            copied(done);
        }
    }

    private static HttpRequestMessage Request(Uri uri)
    {
        var message = new HttpRequestMessage(HttpMethod.Get, uri);
        message.Headers.UserAgent.Add(new ProductInfoHeaderValue(UserAgent, null));
        return message;
    }

    /// <summary>What must be true of any answer from the feed: no downgrade from https, and a success status.</summary>
    private static void EnsureFeedAnswer(HttpResponseMessage response, Uri asked)
    {
        // After redirects, the handler sets RequestMessage.RequestUri to the final address. The
        // asked URI is the fallback.
        var final = response.RequestMessage?.RequestUri ?? asked;
        // Only a downgrade from https is refused. A loopback http feed is not checked here.
        if (asked.Scheme == Uri.UriSchemeHttps && final.Scheme != Uri.UriSchemeHttps)
        {
            throw new HttpRequestException("the feed redirected to plain http");
        }
        // The scheme is checked first, so a redirect to http fails as such even when the status is
        // also an error.
        response.EnsureSuccessStatusCode();
    }
}
