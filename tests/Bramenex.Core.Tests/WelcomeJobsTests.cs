/*
 * Drives the first-start welcome end to end against a fresh coworkd core. Each test gets its own
 * temp data folder, starts a session through TestCore.Session, builds a SetupModel on the new
 * AppState, and waits until the core reports Ready. Tests first enter InlineUi's serial context,
 * so their steps and view-model continuations take turns with core events, and then poll with
 * ui.Until for anything that arrives asynchronously. Every session started is kept, so disposal
 * can stop them all before the folder goes; a test may call StartAsync again on the same folder to
 * see what survives a restart.
 */
using Bramenex.Client;
using Bramenex.Client.Core;
using Bramenex.Client.Platform;
using Bramenex.Client.Settings;
using Bramenex.Client.State;
using Bramenex.Client.ViewModels.Settings;
using Bramenex.Client.Wire;

namespace Bramenex.Core.Tests;

/// <summary>The first-start welcome, walked through WelcomeViewModel and SetupModel against a fresh stand-in core.</summary>
public sealed class WelcomeJobsTests : IAsyncLifetime
{
    /// <summary>
    /// Each test instance gets its own temporary folder, so the core's records never carry over
    /// between tests.
    /// </summary>
    private readonly string dataDir = Directory.CreateTempSubdirectory("welcome-").FullName;
    private readonly InlineUi ui = new();
    private readonly Browser browser = new();
    /// <summary>
    /// Holds every session StartAsync made, including one a restart test already stopped, so
    /// DisposeAsync reaches them all.
    /// </summary>
    private readonly List<CoreSession> sessions = [];
    /// <summary>
    /// Replaced on each StartAsync, so after a restart a test must read the new state and setup.
    /// </summary>
    private AppState state = null!;
    private SetupModel setup = null!;

    /// <summary>
    /// Null until the setup shows the welcome, which is why each test waits for IsWelcoming before
    /// reading it.
    /// </summary>
    private WelcomeViewModel Welcome => setup.Welcome!;

    public Task InitializeAsync() => StartAsync();

    public async Task DisposeAsync()
    {
        // Stops each session before the folder the cores were started on is deleted.
        foreach (var session in sessions) await session.StopAsync(TimeSpan.FromSeconds(5));
        Directory.Delete(dataDir, recursive: true);
    }

    /// <summary>Starts the core on the data dir the way the program does, with a fresh state and setup.</summary>
    private async Task StartAsync()
    {
        (state, var session) = TestCore.Session(dataDir, ui);
        sessions.Add(session);
        // A new SetupModel per start, so a restart sees only what the core kept, not earlier
        // view-model state.
        setup = new SetupModel(state, browser, new MemorySettings(), _ => null);
        session.Start();
        // Start returns before the core is up; the wait polls every 50 ms for up to 20 s.
        await ui.Until(() => state.Phase == CorePhase.Ready);
    }

    [Fact]
    public async Task The_question_leads_to_the_team_or_the_own_key_and_back()
    {
        // Enters the serial context first, so command continuations and core events run one at a
        // time, as on the UI thread.
        await ui.Enter();
        await ui.Until(() => setup.IsWelcoming);
        Assert.True(Welcome.IsQuestion);
        Welcome.ChooseTeamCommand.Execute(null);
        Assert.True(Welcome.IsTeam);
        Welcome.BackCommand.Execute(null);
        Welcome.ChooseOwnCommand.Execute(null);
        Welcome.ChooseOtherCommand.Execute(null);
        // Back from the other-server form returns to the own-key step, not the question; only the
        // next Back reaches the question.
        Welcome.BackCommand.Execute(null);
        Assert.True(Welcome.IsOwn);
        Welcome.BackCommand.Execute(null);
        Assert.True(Welcome.IsQuestion);
    }

    [Fact]
    public async Task Team_sign_in_can_be_cancelled_then_completes_a_membership_is_chosen_and_signed_out()
    {
        await ui.Enter();
        await ui.Until(() => setup.IsWelcoming);
        var welcome = Welcome;
        welcome.ChooseTeamCommand.Execute(null);
        welcome.TeamServer = "https://teams.example";

        // Browser.Completes is still false, so the sign-in page is only noted and never fetched,
        // leaving the welcome waiting until it is cancelled.
        await welcome.SignInCommand.ExecuteAsync(null);
        Assert.True(welcome.Waiting);
        welcome.CancelSignInCommand.Execute(null);
        Assert.True(welcome.ShowSignIn);

        // From here Browser.Open fetches the sign-in page itself, which lets the core's sign-in
        // finish.
        browser.Completes = true;
        await welcome.SignInCommand.ExecuteAsync(null);
        await ui.Until(() => welcome.ShowChoice);
        // The core answers this server with two memberships, in this order.
        Assert.Equal(["teams.example", "teams.example-projekte"], welcome.Teams.Select(t => t.Id));

        await welcome.ChooseMembershipCommand.ExecuteAsync(welcome.Teams[1]);
        // Choosing the second membership makes it the state's team and closes the choice.
        await ui.Until(() => state.Team?.TeamId == "teams.example-projekte" && !welcome.ShowChoice);

        // The chosen team's connection arrives and is offered with its models.
        await ui.Until(() => welcome.IsModel);
        // Working is awaited so the model list has finished loading before it is counted.
        await welcome.Working;
        Assert.Equal(2, welcome.Offered.Count);

        await welcome.SignOutCommand.ExecuteAsync(null);
        // Signing out clears the team and returns to the sign-in view with no error set.
        await ui.Until(() => state.Team is null && welcome.ShowSignIn);
        Assert.Null(welcome.SignInError);
    }

    [Fact]
    public async Task A_team_server_of_ones_own_has_no_team_until_one_is_made_there_and_checked_again()
    {
        await ui.Enter();
        await ui.Until(() => setup.IsWelcoming);
        var welcome = Welcome;
        welcome.ChooseTeamCommand.Execute(null);
        welcome.TeamServer = "https://team.meinefirma.de";
        browser.Completes = true;
        await welcome.SignInCommand.ExecuteAsync(null);
        // The sign-in succeeds, but the core reports no team for this server, so the no-team view
        // shows.
        await ui.Until(() => welcome.ShowNoTeam);

        // "Team erstellen" opens the server's page, which makes the team; "Noch einmal prüfen" finds it.
        welcome.OpenTeamServerCommand.Execute(null);
        // Sync asks the core again; by now the team exists, with the signed-in person as admin.
        await welcome.SyncCommand.ExecuteAsync(null);
        await ui.Until(() => state.Team?.TeamId == "team.meinefirma.de" && !welcome.ShowNoTeam);
        Assert.Equal("admin", state.Team!.Teams.Single().Role);
    }

    [Fact]
    public async Task An_own_key_connects_and_a_provider_without_its_key_is_refused()
    {
        await ui.Enter();
        await ui.Until(() => setup.IsWelcoming);
        var welcome = Welcome;
        welcome.ChooseOwnCommand.Execute(null);
        // On the own-key step, connect stays disabled until a key is given.
        Assert.False(welcome.CanConnect);
        welcome.OpenConsoleCommand.Execute(null);
        Assert.Equal("https://console.konduit.eu/", browser.Opened.Single().ToString());

        welcome.ChooseOtherCommand.Execute(null);
        welcome.ServerName = "Zuhause";
        welcome.ServerAddress = "https://llm.example.org";
        // Connecting to another server without a key fails with the bad-key text and keeps the
        // form open.
        await welcome.ConnectCommand.ExecuteAsync(null);
        Assert.Equal(Texts.Error_BadKey, welcome.Error);
        Assert.True(welcome.IsOther);

        welcome.ServerKey = "sk-haus";
        await welcome.ConnectCommand.ExecuteAsync(null);
        Assert.True(welcome.IsModel);
        // With a key, the connection is made and the chosen model's name combines the server name
        // with the model's.
        Assert.Equal("Zuhause Schnell", welcome.Chosen?.Name);
    }

    [Fact]
    public async Task Finishing_the_model_step_ends_the_welcome_and_a_restart_does_not_show_it_again()
    {
        await ui.Enter();
        await ui.Until(() => setup.IsWelcoming);
        var welcome = Welcome;
        welcome.ChooseOwnCommand.Execute(null);
        welcome.Key = "sk-eigen";
        await welcome.ConnectCommand.ExecuteAsync(null);
        // Picks the second offered model instead of the preselected one.
        welcome.Chosen = welcome.Offered[1];
        await welcome.FinishCommand.ExecuteAsync(null);
        // Finishing ends the welcome at once; the default model reaches the state later, hence the
        // wait.
        Assert.False(setup.IsWelcoming);
        await ui.Until(() => state.DefaultModel == welcome.Offered[1].Id);

        // Stops the first core and starts a second on the same folder: the welcome stays hidden
        // and the one connection made earlier is still there.
        await sessions[0].StopAsync(TimeSpan.FromSeconds(5));
        await StartAsync();
        Assert.False(setup.IsWelcoming);
        Assert.Single(state.Connections);
    }
}
