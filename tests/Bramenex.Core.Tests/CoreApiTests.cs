/*
 * Tests CoreApi's HTTP handling by pointing it at a local HttpListener and answering each request
 * by hand. Each test starts an API call without awaiting it, takes the pending request from the
 * listener, checks or answers it through Answer, and only then awaits the call. Every test gets
 * its own port, listener and client from the constructor, and Dispose releases them.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Bramenex.Client.Api;
using Bramenex.Client.Wire.Bodies;

namespace Bramenex.Core.Tests;

/// <summary>CoreApi against a plain local listener standing for the core.</summary>
public sealed class CoreApiTests : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly CoreApi api;

    public CoreApiTests()
    {
        // Port 0 lets the OS pick a free loopback port. It is read and then released so that
        // HttpListener can bind the same number.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // HttpListener only accepts prefixes that end in a slash.
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        api = new CoreApi(new Uri($"http://127.0.0.1:{port}/"), "geheim");
    }

    public void Dispose()
    {
        api.Dispose();
        listener.Close();
    }

    /// <summary>
    /// Closing the response is what completes the client's pending request. Until then the awaited
    /// call cannot finish.
    /// </summary>
    private static async Task Answer(HttpListenerContext http, int status, string json)
    {
        http.Response.StatusCode = status;
        http.Response.ContentType = "application/json";
        await http.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(json));
        http.Response.Close();
    }

    [Fact]
    public async Task A_call_goes_to_its_route_with_the_token_and_its_body_and_reads_the_answer()
    {
        // The call is kept unawaited. Awaiting it here would block, because nothing answers the
        // request until GetContextAsync below.
        var call = api.PatchChatAsync("c 1", new ChatPatch { Title = "Neu" });
        var http = await listener.GetContextAsync();
        using var body = JsonDocument.Parse(await new StreamReader(http.Request.InputStream).ReadToEndAsync());

        // The id's space is percent-escaped in the path, so "c 1" arrives as c%201.
        Assert.Equal("PATCH /chats/c%201", $"{http.Request.HttpMethod} {http.Request.RawUrl}");
        Assert.Equal("Bearer geheim", http.Request.Headers["Authorization"]);
        Assert.Equal("Neu", body.RootElement.GetProperty("title").GetString());
        await Answer(http, 200, """{"id":"c 1","title":"Neu"}""");
        Assert.Equal("Neu", (await call).Title);
    }

    [Fact]
    public async Task An_error_body_becomes_its_code_and_status_and_no_core_becomes_core_down()
    {
        var call = api.AddConnectionAsync(new NewConnection("Firma", "openai", "https://llm.example.org", ""));
        await Answer(await listener.GetContextAsync(), 400, """{"error":{"code":"bad_key","message":"Schlüssel fehlt"}}""");
        var refused = await Assert.ThrowsAsync<CoreException>(() => call);
        // The error body's code and message, together with the HTTP status, land on the
        // CoreException's fields.
        Assert.Equal(("bad_key", 400, "Schlüssel fehlt"), (refused.Code, refused.Status, refused.Message));

        // Once the listener stops, the connection is refused and surfaces as "core_down" with a
        // null Status.
        listener.Stop();
        var down = await Assert.ThrowsAsync<CoreException>(() => api.ModelsAsync());
        Assert.Equal(("core_down", null), (down.Code, down.Status));
    }
}
