/*
 * Walks each settings pane's view model against a fresh core with its own temporary directory.
 * InitializeAsync builds the session, a SetupModel over in-memory settings and the test Browser,
 * and a single SettingsContext that every pane shares. It then starts the session and waits for
 * Ready. Each test creates its pane and disposes it at the end. Tests await the tasks the view
 * models expose (Saving, Changing, Adding, Working, Switching) for their own writes, and poll
 * ui.Until for values that come back through state. The last test needs no core: it checks
 * connector row flags and SettingsRules.NeedsAttention directly.
 */
using Bramenex.Client;
using Bramenex.Client.Core;
using Bramenex.Client.Navigation;
using Bramenex.Client.Platform;
using Bramenex.Client.Settings;
using Bramenex.Client.State;
using Bramenex.Client.Updates;
using Bramenex.Client.ViewModels.Meetings;
using Bramenex.Client.ViewModels.Settings;
using Bramenex.Client.Wire;
using Bramenex.Client.Wire.Bodies;

namespace Bramenex.Core.Tests;

/// <summary>The settings panes' jobs, walked through their view models against a fresh stand-in core.</summary>
public sealed class SettingsJobsTests : IAsyncLifetime
{
    private readonly string dataDir = Directory.CreateTempSubdirectory("settings-").FullName;
    private readonly InlineUi ui = new();
    private readonly Browser browser = new();
    private readonly Dialogs dialogs = new();
    private readonly Appearance appearance = new();
    private CoreSession session = null!;
    private AppState state = null!;
    private SettingsContext ctx = null!;

    public async Task InitializeAsync()
    {
        (state, session) = TestCore.Session(dataDir, ui);
        var setup = new SetupModel(state, browser, new MemorySettings(), _ => null);
        // Delay is replaced by a task that is already complete, so any wait a pane requests
        // through the context finishes at once.
        ctx = new SettingsContext(setup, dialogs, appearance, new NoStartAtLogin()) { Delay = (_, _) => Task.CompletedTask };
        session.Start();
        await ui.Until(() => state.Phase == CorePhase.Ready);
    }

    public async Task DisposeAsync()
    {
        await session.StopAsync(TimeSpan.FromSeconds(5));
        Directory.Delete(dataDir, recursive: true);
    }

    [Fact]
    public async Task General_sets_the_look_the_agents_mode_and_expert_mode_and_says_start_at_login_is_not_offered()
    {
        await ui.Enter();
        // The mode switch below changes BuiltinAgent, so the test waits for it to load.
        await ui.Until(() => state.BuiltinAgent is not null);
        using var general = new GeneralSettingsViewModel(ctx);
        general.Appearance = general.Appearances.Single(a => a.Value == "dark");
        // Choosing an appearance applies it at once through IAppearance and stores it in setup
        // settings under "appearance".
        Assert.Equal(["dark"], appearance.Applied);
        Assert.Equal("dark", ctx.Setup.Settings.Get("appearance"));

        // Auto is taken as on unless it is explicitly false. The test picks the opposite mode so
        // the change is visible: with Auto null, auto is true, "manual" is chosen, and the wait
        // ends when Auto becomes false.
        var auto = state.BuiltinAgent!.Auto != false;
        general.Mode = general.Modes.Single(m => m.Value == (auto ? "manual" : "auto"));
        await general.Saving;
        await ui.Until(() => (state.BuiltinAgent!.Auto != false) != auto);

        // Expert is flipped relative to state, and the wait ends when state agrees with the pane.
        general.Expert = !state.MeetingSettings.Expert;
        await general.ExpertChanging;
        await ui.Until(() => state.MeetingSettings.Expert == general.Expert);

        // With NoStartAtLogin the background section is hidden. Turning StartAtLogin on snaps it
        // back to false and sets the failure text.
        Assert.False(general.ShowBackground);
        general.StartAtLogin = true;
        Assert.False(general.StartAtLogin);
        Assert.Equal(SettingsTexts.General_StartAtLoginFailed, general.BackgroundError);
    }

    [Fact]
    public async Task Models_are_listed_the_default_changes_or_rolls_back_and_a_connection_is_added_and_removed()
    {
        await ui.Enter();
        using var models = new ModelsSettingsViewModel(ctx);
        models.StartAddingCommand.Execute(null);
        models.NewName = "Zuhause";
        models.NewAddress = "https://llm.example.org";
        // With no key set the add fails and AddError is set. After a key is added, the second add
        // closes the form.
        await models.AddCommand.ExecuteAsync(null);
        Assert.NotNull(models.AddError);
        models.NewKey = "sk-haus";
        await models.AddCommand.ExecuteAsync(null);
        Assert.False(models.IsAdding);
        await ui.Until(() => models.Rows.Count == 1);

        // Retry reloads the list. The wait ends once some option has a non-empty Value that
        // differs from the current default.
        await models.RetryCommand.ExecuteAsync(null);
        await ui.Until(() => models.HasModels && models.Options.Any(o => o.Value.Length > 0 && o.Value != state.DefaultModel));
        var pick = models.Options.First(o => o.Value.Length > 0 && o.Value != state.DefaultModel);
        models.Selected = pick;
        await models.Changing;
        // After Changing completes, state.DefaultModel already holds the pick.
        Assert.Equal(pick.Value, state.DefaultModel);

        // A model the core doesn't have: the default goes back and says why (after the core's echo of
        // the change above, which would otherwise count as a newer default).
        await Task.Delay(500);
        // Builds a model id under the first connection that the core does not list.
        var gone = new Choice(state.Connections[0].Id + "/weg", "weg");
        models.Selected = gone;
        await models.Changing;
        // The refused change leaves the default at pick and sets DefaultError.
        Assert.Equal(pick.Value, state.DefaultModel);
        Assert.NotNull(models.DefaultError);

        // The first removal is declined, so the connection stays. The second is confirmed, and the
        // pane then reports NoConnections.
        dialogs.Answers.Enqueue(false);
        await models.RemoveCommand.ExecuteAsync(models.Rows[0]);
        Assert.Single(state.Connections);
        dialogs.Answers.Enqueue(true);
        await models.RemoveCommand.ExecuteAsync(models.Rows[0]);
        await ui.Until(() => models.NoConnections);
    }

    [Fact]
    public async Task Memory_switches_adds_edits_deletes_and_forgets_all_after_asking()
    {
        await ui.Enter();
        await ui.Until(() => state.Memory is not null);
        using var memory = new MemorySettingsViewModel(ctx);
        // Memory may start switched off. It is switched on only when needed, and Switching is
        // awaited.
        if (!memory.Enabled)
        {
            memory.Enabled = true;
            await memory.Switching;
        }
        memory.AddCommand.Execute(null);
        memory.Draft = "Ich trinke Tee";
        // DraftCount formats the draft's length with MaxLength. "Ich trinke Tee" has 14
        // characters.
        Assert.Equal(SettingsRules.Format(SettingsTexts.Memory_Length, 14, memory.MaxLength), memory.DraftCount);
        await memory.SaveCommand.ExecuteAsync(null);
        await ui.Until(() => memory.Rows.Count == 1);
        Assert.Contains("1", memory.CountText);

        // Editing loads the row into the draft, so saving replaces its text instead of adding a
        // second row.
        memory.EditCommand.Execute(memory.Rows[0]);
        memory.Draft = "Ich trinke Kaffee";
        await memory.SaveCommand.ExecuteAsync(null);
        await ui.Until(() => memory.Rows.Single().Text == "Ich trinke Kaffee");

        memory.AddCommand.Execute(null);
        memory.Draft = "Zweite Notiz";
        await memory.SaveCommand.ExecuteAsync(null);
        await ui.Until(() => memory.Rows.Count == 2);
        await memory.DeleteCommand.ExecuteAsync(memory.Rows[0]);
        await ui.Until(() => memory.Rows.Count == 1);

        // Forget-all asks first. The queued true confirms it, and the pane ends up showing its
        // empty state.
        dialogs.Answers.Enqueue(true);
        await memory.ForgetAllCommand.ExecuteAsync(null);
        await ui.Until(() => memory.ShowEmpty);

        memory.Enabled = false;
        await memory.Switching;
        // Once memory is off, state reports it disabled and CanAdd turns false.
        await ui.Until(() => state.Memory!.Enabled == false && !memory.CanAdd);
    }

    [Fact]
    public async Task Connectors_are_added_from_suggestions_the_directory_an_address_and_a_mailbox_then_managed()
    {
        await ui.Enter();
        using var connectors = new ConnectorsSettingsViewModel(ctx);
        // Adding the first suggestion opens the browser exactly once to sign in. While that
        // sign-in waits, the row offers Cancel.
        connectors.AddSuggestedCommand.Execute(connectors.Suggestions[0]);
        await connectors.Adding;
        await connectors.Working;
        Assert.Single(browser.Opened);
        await ui.Until(() => connectors.Rows.Count == 1 && connectors.Rows[0].ShowCancel);
        connectors.CancelSignInCommand.Execute(connectors.Rows[0]);
        await connectors.Working;
        // After cancelling, the row either offers sign-in again or shows a warning.
        await ui.Until(() => connectors.Rows[0].ShowSignIn || connectors.Rows[0].IsWarning);

        connectors.StartAddingCommand.Execute(null);
        // Two characters start no search; the third does, and Searched is awaited.
        connectors.Query = "Ka";
        Assert.False(connectors.Searching);
        connectors.Query = "Kal";
        await connectors.Searched;
        Assert.Equal("Kalender", connectors.Found.Single().Name);
        connectors.ChooseServiceCommand.Execute(connectors.Found[0]);
        await connectors.Adding;
        await ui.Until(() => connectors.Rows.Count == 2);

        connectors.StartAddingCommand.Execute(null);
        connectors.ChooseOtherCommand.Execute(null);
        (connectors.NewName, connectors.NewAddress, connectors.NewKey) = ("Intern", "https://intern.example.org/mcp", "geheim");
        connectors.AddOtherCommand.Execute(null);
        await connectors.Adding;
        await ui.Until(() => connectors.Rows.Count == 3);

        connectors.StartAddingCommand.Execute(null);
        connectors.ChooseMailCommand.Execute(null);
        (connectors.MailAddress, connectors.MailPassword) = ("ich@outlook.com", "pw");
        // This address draws the Connectors_MailMicrosoft hint and cannot be added.
        Assert.Equal(SettingsTexts.Connectors_MailMicrosoft, connectors.MailHint);
        Assert.False(connectors.CanAddMail);
        (connectors.MailAddress, connectors.MailPassword) = ("ich@post.invalid", "pw");
        // With no servers given for this domain, the add fails, ShowServers opens the server
        // fields and AddError is set. With IMAP and SMTP hosts filled in, the second add succeeds.
        connectors.AddMailCommand.Execute(null);
        await connectors.Adding;
        Assert.True(connectors.ShowServers);
        Assert.NotNull(connectors.AddError);
        (connectors.MailImap, connectors.MailSmtp) = ("imap.example.org", "smtp.example.org");
        connectors.AddMailCommand.Execute(null);
        await connectors.Adding;
        await ui.Until(() => connectors.Rows.Count == 4);

        var mail = connectors.Rows.Single(r => r.IsMailbox);
        var send = mail.Tools.Single(t => t.Name == "send_mail");
        // Selecting "block" saves the tool's permission. The wait ends once the refreshed row
        // reads it back.
        send.Selected = send.Options.Single(o => o.Value == "block");
        await connectors.Working;
        await ui.Until(() => connectors.Rows.Single(r => r.IsMailbox).Tools.Single(t => t.Name == "send_mail").Permission == "block");

        connectors.RetryCommand.Execute(mail);
        await connectors.Working;
        dialogs.Answers.Enqueue(true);
        // Removal is confirmed, leaving three connectors.
        await connectors.RemoveCommand.ExecuteAsync(connectors.Rows.Single(r => r.IsMailbox));
        await ui.Until(() => connectors.Rows.Count == 3);
    }

    [Fact]
    public async Task Team_signs_in_with_cancel_takes_another_server_chooses_syncs_opens_and_signs_out()
    {
        await ui.Enter();
        using var team = new TeamSettingsViewModel(ctx);
        team.OtherServerOpen = true;
        // An input that is not an address is rejected with Team_BadAddress.
        team.TeamServer = "kein server";
        await team.SignInCommand.ExecuteAsync(null);
        Assert.Equal(SettingsTexts.Team_BadAddress, team.LoginError);

        team.TeamServer = "https://teams.example";
        // Sign-in now waits on the browser, and cancelling returns to SignedOut.
        await team.SignInCommand.ExecuteAsync(null);
        Assert.True(team.Waiting);
        team.CancelSignInCommand.Execute(null);
        Assert.True(team.SignedOut);

        // With Completes set, the browser sign-in finishes and the team picker appears.
        browser.Completes = true;
        await team.SignInCommand.ExecuteAsync(null);
        await ui.Until(() => team.SignedIn && team.ShowPicker);
        team.SelectedTeam = team.TeamOptions.Single(o => o.Value == "teams.example-projekte");
        await team.Choosing;
        await ui.Until(() => state.Team?.TeamId == "teams.example-projekte" && team.ShowLastSynced);
        Assert.Null(team.LoginError);
        await team.SyncCommand.ExecuteAsync(null);
        browser.Completes = false;
        team.OpenTeamServerCommand.Execute(null);
        // The expected trailing slash comes from Uri, which renders an empty path as "/".
        Assert.Equal("https://teams.example/", browser.Opened[^1].ToString());

        dialogs.Answers.Enqueue(true);
        await team.SignOutCommand.ExecuteAsync(null);
        await ui.Until(() => team.SignedOut);
        // Only the sign-out asked a question.
        Assert.Single(dialogs.Asked);
    }

    [Fact]
    public async Task Skill_sync_turns_on_takes_a_new_code_refuses_a_wrong_one_resets_and_turns_off()
    {
        await ui.Enter();
        // Skill sync needs a team sign-in, so the test completes one through Setup directly.
        browser.Completes = true;
        await ctx.Setup.StartTeamSignInAsync();
        await ui.Until(() => state.Team?.SignedIn == true);
        using var sync = new SkillSyncViewModel(ctx);
        Assert.True(sync.Shown);

        sync.TurnOnCommand.Execute(null);
        // Generate fills in Code. That code is kept so it can be tried again after it has been
        // replaced.
        sync.Editor!.GenerateCommand.Execute(null);
        var code = sync.Editor.Code;
        await sync.Editor.ConfirmCommand.ExecuteAsync(null);
        Assert.True(sync.IsOn);
        Assert.False(sync.EditorOpen);

        sync.NewCodeCommand.Execute(null);
        // A new code replaces the old one, so the old code is wrong from here on.
        sync.Editor!.Code = code + "-neu";
        await sync.Editor.ConfirmCommand.ExecuteAsync(null);
        Assert.False(sync.EditorOpen);

        // Turning on again with the old code: refused as wrong, and reset is offered.
        sync.TurnOnCommand.Execute(null);
        var editor = sync.Editor!;
        editor.Code = code;
        await editor.ConfirmCommand.ExecuteAsync(null);
        Assert.True(editor.Wrong && editor.ShowReset);
        Assert.NotNull(editor.Error);
        dialogs.Answers.Enqueue(true);
        // Reset asks first. Once confirmed, it closes the editor.
        await editor.ResetCommand.ExecuteAsync(null);
        Assert.False(sync.EditorOpen);

        // A declined turn-off keeps sync on. A confirmed one turns it off.
        dialogs.Answers.Enqueue(false);
        await sync.TurnOffCommand.ExecuteAsync(null);
        Assert.True(sync.IsOn);
        dialogs.Answers.Enqueue(true);
        await sync.TurnOffCommand.ExecuteAsync(null);
        await ui.Until(() => sync.IsOff);
    }

    [Fact]
    public async Task Updates_check_on_demand_remember_the_automatic_switch_and_say_when_the_app_is_not_installed()
    {
        await ui.Enter();
        var settings = new MemorySettings();
        var feed = UpdateFeed.Parse("https://updates.example.org/");
        // The backend reports an installed 1.0.0 and offers 1.1.0. Turning automatic checks off
        // stores "false" under AutomaticChecksKey.
        using var updates = new UpdatesViewModel(new UpdateService(feed, new Backend(installed: true), "1.0.0", settings: settings), ui);
        updates.IsAutomatic = false;
        Assert.Equal("false", settings.Get(UpdateService.AutomaticChecksKey));
        await updates.CheckNowCommand.ExecuteAsync(null);
        Assert.True(updates.IsUpdateAvailable);
        Assert.Contains("1.1.0", updates.StatusText);

        // When the app is not installed, updating is disabled and the status says so.
        using var uninstalled = new UpdatesViewModel(new UpdateService(feed, new Backend(installed: false), "1.0.0"), ui);
        Assert.False(uninstalled.CanUpdate);
        Assert.Contains("nicht installiert", uninstalled.StatusText);
    }

    [Fact]
    public void Connector_kinds_choose_the_row_actions_and_the_attention_dots()
    {
        var ok = new Connector { Id = "c", Name = "Wiki", Url = "https://wiki.example.org/mcp", SignIn = "done" };
        // Rows, in order: signed in, waiting, sign-in needed, signed_out error, upstream error,
        // blocked.
        var kinds = new[]
        {
            ok, ok with { SignIn = "waiting" }, ok with { SignIn = "needed" },
            ok with { Error = new WireError { Code = "signed_out" } }, ok with { Error = new WireError { Code = "upstream" } },
            ok with { Blocked = true },
        }.Select(c => new ConnectorRow(c, false, null)).ToList();
        // Each assert lists one flag across the six rows. Only the waiting row shows Cancel, and
        // only the upstream error shows Retry. Needed and signed_out rows are warnings; upstream
        // and blocked rows are errors.
        Assert.Equal([true, false, true, true, true, false], kinds.Select(r => r.ShowSignIn));
        Assert.Equal([false, true, false, false, false, false], kinds.Select(r => r.ShowCancel));
        Assert.Equal([false, false, false, false, true, false], kinds.Select(r => r.ShowRetry));
        Assert.Equal([false, false, true, true, false, false], kinds.Select(r => r.IsWarning));
        Assert.Equal([false, false, false, false, true, true], kinds.Select(r => r.IsError));
        // The signed_out row labels its button Connectors_SignInAgain.
        Assert.Equal(SettingsTexts.Connectors_SignInAgain, kinds[3].SignInText);
        // A non-null third argument makes even the signed-in connector an error.
        Assert.True(new ConnectorRow(ok, false, "kaputt").IsError);

        var off = new SkillSync { State = "off" };
        // The Connectors pane needs attention for a connector that needs sign-in, but not for a
        // waiting or blocked one. Skill sync's "key_changed" flags the Team pane, while General is
        // flagged by neither.
        Assert.True(SettingsRules.NeedsAttention(SettingsPane.Connectors, null, off, [kinds[2].Connector]));
        Assert.False(SettingsRules.NeedsAttention(SettingsPane.Connectors, null, off, [kinds[1].Connector, kinds[5].Connector]));
        Assert.True(SettingsRules.NeedsAttention(SettingsPane.Team, null, off with { State = "key_changed" }, []));
        Assert.False(SettingsRules.NeedsAttention(SettingsPane.General, null, off with { State = "key_changed" }, [kinds[2].Connector]));
    }

    /// <summary>
    /// Fixed answers: 1.1.0 is always on offer, and downloading or applying does nothing.
    /// </summary>
    private sealed class Backend(bool installed) : IUpdateBackend
    {
        public bool IsInstalled => installed;
        public string CurrentVersion => "1.0.0";
        public UpdateOffer PendingRestart => null!;
        public Task<UpdateOffer> CheckAsync(CancellationToken ct) => Task.FromResult(new UpdateOffer("1.1.0"));
        public Task DownloadAsync(UpdateOffer offer, Action<int> progress, CancellationToken ct) => Task.CompletedTask;
        public void ApplyAndRestart(UpdateOffer offer, bool silent, string[] restartArgs) { }
    }

    /// <summary>
    /// Records each applied appearance value in order.
    /// </summary>
    private sealed class Appearance : IAppearance
    {
        public readonly List<string> Applied = [];
        public void Apply(string value) => Applied.Add(value);
    }
}
