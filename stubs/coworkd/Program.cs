// A stand-in for the core (coworkd), which can't be had here: a plain local HTTP server that serves the routes
// Bramenex.Client.Api.CoreApi calls, computing its answers from what it is sent and from its own records.
// Lifecycle as CoreSupervisor expects: COWORKD_TOKEN and COWORKD_DATA_DIR from the environment, 127.0.0.1 on
// port 0, one stdout line {"port":N}, 401 without the bearer token, and an end when stdin closes.
using System.Net;
using System.Text.Json;
using Bramenex.Client.Wire;
using Coworkd;

string? token = Environment.GetEnvironmentVariable("COWORKD_TOKEN");
string? dataDir = Environment.GetEnvironmentVariable("COWORKD_DATA_DIR");
if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(dataDir))
{
    Console.Error.WriteLine("coworkd: COWORKD_TOKEN and COWORKD_DATA_DIR are needed");
    return 2;
}

var builder = WebApplication.CreateSlimBuilder(args);
builder.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, 0));
// stdout carries the handshake line alone.
builder.Logging.ClearProviders();
var app = builder.Build();

var core = new Core(Store.Load(dataDir));

app.Use(async (http, next) =>
{
    // The sign-in pages and the own team server's page are opened in the person's browser, which has no token.
    bool open = http.Request.Path.StartsWithSegments("/signin") || http.Request.Path.StartsWithSegments("/team-server");
    if (!open && http.Request.Headers.Authorization.ToString() != "Bearer " + token)
    {
        await Wire.Error(http, new Fail(401, "forbidden", "Falscher oder fehlender Zugangsschlüssel."));
        return;
    }
    try
    {
        await next(http);
    }
    catch (Fail f)
    {
        await Wire.Error(http, f);
    }
    catch (JsonException e)
    {
        await Wire.Error(http, new Fail(400, "invalid", e.Message));
    }
});

Routes.Map(app, core);

await app.StartAsync();
var port = new Uri(app.Urls.First()).Port;
// The own team server's page moves to this run's port.
core.Do(s => s.Team = Routes.OwnServer(s.Team) is { } host ? s.Team! with { ServerURL = $"http://127.0.0.1:{port}/team-server/{host}" } : s.Team);
Console.Out.WriteLine(JsonSerializer.Serialize(new Handshake { Port = port }, WireJson.Default.Handshake));
Console.Out.Flush();
core.StartSchedule(app.Lifetime.ApplicationStopping);

// Closing stdin is the supervisor's cue to end.
await Console.OpenStandardInput().CopyToAsync(Stream.Null);
await app.StopAsync();
return 0;
