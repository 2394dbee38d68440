/*
 * Unit checks for the Windows platform pieces and the update path, with no real device and no
 * installed app. The audio tests map capture HRESULTs and NAudio wave formats through Wasapi's
 * static helpers. The path and feed tests pass environment dictionaries straight to
 * WindowsPlatform.DataDir and UpdateFeed.Resolve. The Velopack test routes VelopackFeedSource
 * through an HttpClient whose handler answers every request from a function and records each
 * address asked.
 */
using System.Net;
using System.Text;
using Bramenex.Client.Audio;
using Bramenex.Client.Background;
using Bramenex.Client.Updates;
using Bramenex.Platform.Updates;
using Bramenex.Platform.Windows;
using NAudio.Wave;

namespace Bramenex.Platform.Tests;

public class PlatformTests
{
    /// <summary>
    /// Each row pairs a capture HRESULT with the recorder trouble expected for it.
    /// </summary>
    [Theory]
    [InlineData(unchecked((int)0x80070005), RecorderTrouble.Denied)]   // microphone privacy off
    [InlineData(unchecked((int)0x88890004), RecorderTrouble.NoInput)]  // device invalidated
    [InlineData(unchecked((int)0x80070490), RecorderTrouble.NoInput)]  // endpoint not found
    [InlineData(unchecked((int)0x8889000A), RecorderTrouble.Failed)]   // in use exclusively
    public void Capture_failures_map_to_the_troubles_the_meeting_page_tells_apart(int hresult, RecorderTrouble trouble) =>
        Assert.Equal(trouble, Wasapi.TroubleOf(hresult));

    [Fact]
    public void Device_formats_map_to_sample_kinds_and_an_unserved_one_is_refused_by_the_take()
    {
        // IEEE float maps to Float32, an extensible 24-bit format to Int24 and plain 16-bit PCM to
        // Int16.
        Assert.Equal(new AudioFormat(48000, 2, SampleKind.Float32), Wasapi.FormatOf(WaveFormat.CreateIeeeFloatWaveFormat(48000, 2)));
        Assert.Equal(new AudioFormat(44100, 1, SampleKind.Int24), Wasapi.FormatOf(new WaveFormatExtensible(44100, 24, 1)));
        Assert.Equal(SampleKind.Int16, Wasapi.FormatOf(new WaveFormat(16000, 16, 1)).Kind);
        // 8-bit PCM still yields a format, but Take refuses it with ArgumentException.
        Assert.Throws<ArgumentException>(() => new Take(null, Wasapi.FormatOf(new WaveFormat(8000, 8, 1))));
    }

    [Fact]
    public void The_data_folder_lies_under_the_local_app_data_of_the_environment()
    {
        var local = Path.Combine(Path.GetTempPath(), "Lokal Daten");
        // DataDir appends Bramenex to the LOCALAPPDATA value taken from the given dictionary.
        Assert.Equal(Path.Combine(local, "Bramenex"), WindowsPlatform.DataDir(new Dictionary<string, string> { ["LOCALAPPDATA"] = local }));
        // Without the variable the system's own folder stands in.
        Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Bramenex"),
            WindowsPlatform.DataDir(new Dictionary<string, string> { ["LOCALAPPDATA"] = " " }));
    }

    [Fact]
    public void The_login_command_quotes_the_launcher_and_is_told_apart_from_a_plain_start()
    {
        var command = StartAtLoginCommand.For(@"C:\Users\Jana Groß\AppData\Local\Bramenex\current\Bramenex.exe");
        // The path contains spaces, so it is wrapped in double quotes before the --autostart flag.
        Assert.Equal("\"C:\\Users\\Jana Groß\\AppData\\Local\\Bramenex\\current\\Bramenex.exe\" --autostart", command);
        Assert.True(StartAtLoginCommand.LaunchedAtLogin(["--autostart"]));
        // The flag match is case-sensitive.
        Assert.False(StartAtLoginCommand.LaunchedAtLogin(["--Autostart"]));
    }

    [Fact]
    public void The_environment_names_the_feed_before_the_build_and_an_unsafe_one_leaves_updates_off()
    {
        const string build = "https://updates.example.org/bramenex";
        // With no override, the build's address is used, with a trailing slash added so that
        // relative file names resolve inside the folder.
        Assert.Equal(new Uri("https://updates.example.org/bramenex/"), UpdateFeed.Resolve(build, new Dictionary<string, string>())!.BaseUri);
        // The override is trimmed and wins over the build's address; a loopback http address is
        // accepted.
        Assert.Equal(new Uri("http://127.0.0.1:8080/feed/"),
            UpdateFeed.Resolve(build, new Dictionary<string, string> { [UpdateFeed.EnvironmentVariable] = " http://127.0.0.1:8080/feed " })!.BaseUri);
        // A value set but unusable does not fall back to the build's folder.
        Assert.Null(UpdateFeed.Resolve(build, new Dictionary<string, string> { [UpdateFeed.EnvironmentVariable] = "http://updates.example.org/" }));
        // With neither a build address nor an override, updates stay off.
        Assert.Null(UpdateFeed.Resolve(null, new Dictionary<string, string>()));
    }

    [Fact]
    public async Task Velopack_reads_the_channel_index_and_the_packages_from_the_feed_folder()
    {
        // Collects every address the handler receives, in order.
        var asked = new List<Uri>();
        var feed = UpdateFeed.Parse("https://updates.example.org/bramenex")!;
        var source = new VelopackFeedSource(feed, new UpdateFeedClient(new HttpClient(new Answer(uri =>
        {
            asked.Add(uri);
            // Any .json path gets a one-asset channel index; anything else gets a four-byte body,
            // matching the asset's Size, which the download should write as is.
            return uri.AbsolutePath.EndsWith(".json")
                ? """{"Assets":[{"PackageId":"Bramenex","Version":"1.4.0","Type":"Full","FileName":"Bramenex-1.4.0-full.nupkg","SHA1":"00","Size":4}]}"""
                : "PK..";
        }))));

        // Asking for channel win makes the source fetch releases.win.json from the feed folder.
        var index = await source.GetReleaseFeed(null!, "Bramenex", "win");
        var asset = Assert.Single(index.Assets);
        Assert.Equal("1.4.0", asset.Version.ToString());

        var target = Path.GetTempFileName();
        try
        {
            await source.DownloadReleaseEntry(null!, asset, target, _ => { });
            Assert.Equal("PK..", File.ReadAllText(target));
        }
        finally { File.Delete(target); }
        // Exactly two requests: the channel index first, then the package file, both under the
        // feed folder.
        Assert.Equal(["https://updates.example.org/bramenex/releases.win.json", "https://updates.example.org/bramenex/Bramenex-1.4.0-full.nupkg"],
            asked.Select(u => u.AbsoluteUri));
    }

    [Fact]
    public void Outside_an_installed_app_updates_read_as_unavailable()
    {
        // As the program starts: Velopack's hooks first, then the backend.
        UpdateStartup.App().Run();
        // A backend is built even outside an installed app, but it reports no version and no
        // pending restart.
        var backend = UpdateStartup.Backend(UpdateFeed.Parse("https://updates.example.org/bramenex")!, Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance);
        Assert.NotNull(backend);
        Assert.False(backend.IsInstalled);
        Assert.Null(backend.CurrentVersion);
        Assert.Null(backend.PendingRestart);
    }

    /// <summary>Answers every request with the text the function gives for its address.</summary>
    private sealed class Answer(Func<Uri, string> text) : HttpMessageHandler
    {
        /// <summary>
        /// Answers 200 to every request, with a UTF-8 body built from the request's URI.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(text(request.RequestUri!), Encoding.UTF8) });
    }
}
