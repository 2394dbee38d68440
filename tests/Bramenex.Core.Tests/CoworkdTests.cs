/*
 * Runs the real core process through a CoreSupervisor built by TestCore over ProcessCoreHost,
 * wrapped in Watching so the handshake's port is recorded. Each test gets a fresh temporary data
 * directory. One test drives a full chat turn through CoreSession, AppState and ChatsModel on an
 * InlineUi and polls with ui.Until until the streamed answer is in. The other calls the API
 * directly, then again through a second client that holds a different token.
 */
using Bramenex.Client.Api;
using Bramenex.Client.Chats;
using Bramenex.Client.Core;
using Bramenex.Client.Navigation;
using Bramenex.Client.State;
using Bramenex.Client.Wire;

namespace Bramenex.Core.Tests;

/// <summary>The stand-in core, started as the program starts its core: CoreSupervisor with ProcessCoreHost.</summary>
public sealed class CoworkdTests : IAsyncLifetime
{
    private readonly string dataDir = Directory.CreateTempSubdirectory("coworkd-").FullName;
    private readonly Watching host = new(new ProcessCoreHost());
    private CoreSupervisor supervisor = null!;

    public Task InitializeAsync()
    {
        supervisor = TestCore.Supervisor(dataDir, host);
        return Task.CompletedTask;
    }

    public async Task DisposeAsync()
    {
        // The supervisor is stopped before the data directory is deleted.
        await supervisor.StopAsync(TimeSpan.FromSeconds(5));
        Directory.Delete(dataDir, recursive: true);
    }

    [Fact]
    public async Task A_chat_turn_sent_through_ChatsModel_comes_back_streamed_into_the_transcript()
    {
        var ui = new InlineUi();
        var state = new AppState(ui);
        var session = new CoreSession(supervisor, state, ui);
        session.Start();
        // ChatsModel needs a ready session, so the test waits for CorePhase.Ready first.
        await ui.Until(() => state.Phase == CorePhase.Ready);

        var nav = new Navigator();
        using var chats = new ChatsModel(state, nav);
        Assert.True(await chats.NewChatAsync());
        // NewChatAsync navigates to the new chat, so its id is read from the navigator's current
        // route.
        string id = ((Route.Chat)nav.Current).Id;
        var transcript = chats.Open(id);
        chats.Draft(id).Text = "Wie wird das Wetter morgen?";
        Assert.True(await chats.SendAsync(id));

        // Done once an assistant message quotes the prompt in German quotation marks and the
        // single chat no longer reports Running.
        await ui.Until(() => transcript.Messages.Any(m => m.Role == MessageRole.Assistant
            && m.Text?.Contains("„Wie wird das Wetter morgen?“") == true) && state.Chats.Single().Running == false);
        Assert.Equal(MessageRole.User, transcript.Messages[0].Role);
        // The chat's title must start with the prompt's first twelve characters. The range throws
        // if the title is shorter than that.
        Assert.Equal("Wie wird das", state.Chats.Single().Title[..12]);
        await session.StopAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task A_wrong_token_is_refused_and_an_error_body_reaches_the_caller()
    {
        // EnsureRunningAsync hands back the API of the running core, starting it if needed.
        var api = await supervisor.EnsureRunningAsync();
        var missing = await Assert.ThrowsAsync<CoreException>(() => api.GetChatAsync("gibt-es-nicht"));
        Assert.Equal(("not_found", 404), (missing.Code, missing.Status));

        // The port comes from the handshake Watching captured. Only the token differs from the
        // supervisor's client.
        using var stranger = new CoreApi(new Uri($"http://127.0.0.1:{host.Port}/"), "falsch");
        var refused = await Assert.ThrowsAsync<CoreException>(() => stranger.ModelsAsync());
        // A wrong token comes back as code "forbidden" with status 401.
        Assert.Equal(("forbidden", 401), (refused.Code, refused.Status));
    }

    /// <summary>Keeps the handshake line's port, so a second client can knock with another token.</summary>
    private sealed class Watching(ICoreProcessHost inner) : ICoreProcessHost
    {
        public int Port;

        public ICoreProcess Start(CoreStartInfo info) => new Process(inner.Start(info), this);

        /// <summary>
        /// Wraps the real process. Each line read is parsed as a handshake and its Port stored on
        /// the owner, while every other member passes straight through.
        /// </summary>
        private sealed class Process(ICoreProcess p, Watching owner) : ICoreProcess
        {
            public async Task<string?> ReadLineAsync(CancellationToken ct)
            {
                var line = await p.ReadLineAsync(ct);
                owner.Port = System.Text.Json.JsonSerializer.Deserialize(line!, WireJson.Default.Handshake)!.Port;
                return line;
            }
            public bool HasExited => p.HasExited;
            public int? ExitCode => p.ExitCode;
            public Task WaitForExitAsync(CancellationToken ct) => p.WaitForExitAsync(ct);
            public void CloseStandardInput() => p.CloseStandardInput();
            public void Kill() => p.Kill();
            public void Dispose() => p.Dispose();
        }
    }
}
