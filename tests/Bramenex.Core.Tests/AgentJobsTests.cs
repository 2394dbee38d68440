/*
 * Drives the agents page end to end. Each test seeds a core state file in a fresh temporary data
 * dir, starts a core session on it, waits until the state is ready, and builds the page view model
 * the way the shell does. Tests act through commands on the page and its editors, answer
 * confirmations from a queue in the fake dialogs, and choose files through the fake picker. They
 * wait with ui.Until for the core's changes to reach AppState. DisposeAsync disposes the view
 * models, stops the session and then deletes both folders.
 */
using System.IO.Compression;
using Bramenex.Client.Agents;
using Bramenex.Client.Chats;
using Bramenex.Client.Core;
using Bramenex.Client.Navigation;
using Bramenex.Client.Platform;
using Bramenex.Client.State;
using Bramenex.Client.ViewModels.Agents;
using Bramenex.Client.Wire;

namespace Bramenex.Core.Tests;

/// <summary>
/// The jobs of the agents page, through its view models against the stand-in core, whose records
/// start with a team (its skill and its agent), a connector and two own skills.
/// </summary>
public sealed class AgentJobsTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own data dir and records.
    /// </summary>
    private readonly string dataDir = Directory.CreateTempSubdirectory("coworkd-").FullName;
    /// <summary>
    /// Holds the agent's folder, the skill files to import and the export target.
    /// </summary>
    private readonly string files = Directory.CreateTempSubdirectory("agents-").FullName;
    private readonly InlineUi ui = new();
    private readonly Navigator nav = new();
    private readonly Dialogs dialogs = new();
    private readonly Picker picker = new();
    /// <summary>
    /// These are assigned in InitializeAsync and stay null until then.
    /// </summary>
    private CoreSession session = null!;
    private AppState state = null!;
    private ChatsModel chats = null!;
    private AgentsPageViewModel page = null!;

    public async Task InitializeAsync()
    {
        // Seeding comes before the session starts, so the core loads the seeded records.
        Seed();
        (state, session) = TestCore.Session(dataDir, ui);
        session.Start();
        // Waiting for the three seeded skills as well as Ready means the page below is built from
        // the full state.
        await ui.Until(() => state.Phase == CorePhase.Ready && state.Skills.Count == 3);
        chats = new ChatsModel(state, nav);
        // Joined as the program joins it: the shell asks the context for the page of Route.Agents.
        page = (AgentsPageViewModel)new AgentContext(state, nav, dialogs, new ChatViewStarter(chats), picker).Page(new Route.Agents())!;
    }

    public async Task DisposeAsync()
    {
        // The view models go first, then the session stops (waiting up to five seconds), and only
        // then are the folders removed.
        page.Dispose();
        chats.Dispose();
        await session.StopAsync(TimeSpan.FromSeconds(5));
        Directory.Delete(dataDir, recursive: true);
        Directory.Delete(files, recursive: true);
    }

    private void Seed()
    {
        // Title mirrors Name. Source "admin" marks the team skill and "local" the own skills, as
        // the IsTeam rows show.
        static Skill Skill(string id, string source, string name, string body) => new()
        {
            Id = id, Source = source, Name = name, Title = name, Description = "Wofür " + name, Body = body, Author = "chefin@praxis.de",
        };
        // One managed team agent using t1, one connector, and a membership whose id matches
        // TeamId, which sharing needs.
        var seeded = new CoreState
        {
            Agents = [new Agent { Id = "team", Name = "Abrechnung", Instructions = "Team", Managed = true, Skills = ["t1"] }],
            Skills = [Skill("t1", "admin", "briefe", "So schreiben wir Briefe."), Skill("s1", "local", "angebote", "Kurz."), Skill("s2", "local", "notizen", "Knapp.")],
            Connectors = [new Connector { Id = "k1", Name = "Kalender" }],
            Team = new Team { Email = "ich@praxis.de", TeamId = "p", Teams = [new TeamMembership { Id = "p", Name = "Praxis" }] },
        };
        TestCore.Seed(dataDir, seeded);
    }

    [Fact]
    public void The_agents_show_as_tiles_and_the_skills_as_rows()
    {
        // The built-in agent comes first although only the team agent is seeded.
        Assert.Equal(["Bramenex", "Abrechnung"], page.Agents.Select(a => a.Name));
        Assert.True(page.Agents[0].IsBuiltin && page.Agents[1].IsTeam && !page.Agents[1].CanDelete);
        // The letter is the name's first letter, the hue is the stable hash of the id, and the
        // count text is singular for one skill.
        Assert.Equal(("A", AgentRules.TileHue("team"), "1 Skill"), (page.Agents[1].Letter, page.Agents[1].Hue, page.Agents[1].SkillsText));
        // The rows keep the seeded order t1, s1, s2, and of these only t1 is a team skill.
        Assert.Equal([true, false, false], page.Skills.Select(s => s.IsTeam));
        Assert.Contains("Abrechnung", page.Skills[0].UsedByText);
        Assert.Contains("Praxis", page.Skills[1].ShareText);
    }

    [Fact]
    public async Task A_new_agent_is_saved_with_at_most_three_skills_then_edited_and_deleted_after_asking()
    {
        await ui.Enter();
        await page.NewSkillCommand.ExecuteAsync(null);
        // A fourth skill is created first so that the agent editor offers more than three to pick
        // from.
        page.SkillEditor!.Title = "Rechnungen";
        (page.SkillEditor.Description, page.SkillEditor.Body) = ("Für Rechnungen", "Immer mit Nummer.");
        await page.SkillEditor.SubmitCommand.ExecuteAsync(null);
        await ui.Until(() => state.Skills.Count == 4);

        await page.NewAgentCommand.ExecuteAsync(null);
        var editor = page.AgentEditor!;
        (editor.Name, editor.Description, editor.Instructions) = ("Angebote", "Schreibt Angebote", "Freundlich.");
        picker.Folder = files;
        await editor.ChooseFolderCommand.ExecuteAsync(null);
        (editor.Effort, editor.IsAuto) = (editor.EffortChoices[^1], true);
        editor.Connectors.Single().IsOn = true;
        // Once three rows are on, the fourth is disabled, which enforces the at-most-three rule.
        foreach (var row in editor.Skills.Take(3)) row.IsOn = true;
        Assert.False(editor.Skills[3].IsEnabled);
        await editor.SaveCommand.ExecuteAsync(null);
        // A successful save closes the editor.
        Assert.Null(page.AgentEditor);
        await ui.Until(() => state.Agents.Count == 3);
        // The new agent comes after the built-in and the team agent.
        var saved = state.Agents[2];
        Assert.Equal(("Angebote", "Freundlich.", files, true, editor.EffortChoices[^1].Value), (saved.Name, saved.Instructions, saved.Folder, saved.Auto, saved.Effort));
        Assert.Equal(["k1"], saved.Connectors);
        // The first three rows in editor order are t1, s1 and s2, so the newly made skill is the
        // one left off.
        Assert.Equal(["t1", "s1", "s2"], saved.Skills);

        // Cancel with a change asks first; no keeps the editor.
        await page.EditAgentCommand.ExecuteAsync(page.Agents[2]);
        page.AgentEditor!.Name = "Angebote 2";
        // Answers are dequeued in the order the dialogs ask. Here false declines to discard the
        // change.
        dialogs.Answers.Enqueue(false);
        await page.AgentEditor.CancelCommand.ExecuteAsync(null);
        Assert.NotNull(page.AgentEditor);
        // Saving from the still-open editor applies the rename.
        await page.AgentEditor.SaveCommand.ExecuteAsync(null);
        await ui.Until(() => state.Agents[2].Name == "Angebote 2");

        // Deleting asks first; no keeps the agent.
        dialogs.Answers.Enqueue(false);
        await page.DeleteAgentCommand.ExecuteAsync(page.Agents[2]);
        // After a false answer the delete does nothing, so three agents remain.
        Assert.Equal(3, state.Agents.Count);
        dialogs.Answers.Enqueue(true);
        await page.DeleteAgentCommand.ExecuteAsync(page.Agents[2]);
        await ui.Until(() => state.Agents.Count == 2);
        // Asked records every question in order, so the delete question appears twice, once per
        // attempt.
        Assert.Equal(["Änderungen verwerfen?", "Agent „Angebote 2“ löschen?", "Agent „Angebote 2“ löschen?"], dialogs.Asked);
    }

    [Fact]
    public async Task A_team_agent_keeps_its_locked_parts()
    {
        await ui.Enter();
        await page.EditAgentCommand.ExecuteAsync(page.Agents[1]);
        var editor = page.AgentEditor!;
        // A managed agent's editor is locked, and none of its skill rows can be toggled.
        Assert.True(editor.Locked && editor.Skills.All(s => !s.IsEnabled));
        (editor.Name, editor.Instructions, editor.Folder) = ("Umbenannt", "Anders", files);
        await editor.SaveCommand.ExecuteAsync(null);
        // The test waits on the folder because it is the one change that goes through.
        await ui.Until(() => state.Agents[1].Folder == files);
        // Name and instructions keep their seeded values although the editor changed them.
        Assert.Equal(("Abrechnung", "Team"), (state.Agents[1].Name, state.Agents[1].Instructions));
        Assert.Equal(["t1"], state.Agents[1].Skills);
    }

    [Fact]
    public async Task A_chat_starts_as_the_chosen_agent()
    {
        await ui.Enter();
        await page.StartChatCommand.ExecuteAsync(page.Agents[1]);
        // Starting a chat navigates to its route. The id is read from that route, and the chat
        // then appears in the state.
        var id = ((Route.Chat)nav.Current).Id;
        await ui.Until(() => state.Chats.Any(c => c.Id == id));
        Assert.Equal("team", state.Chats.Single(c => c.Id == id).AgentId);
    }

    [Fact]
    public async Task Skills_are_edited_over_a_conflict_proposed_switched_and_deleted()
    {
        await ui.Enter();
        // Skills[1] is the own skill s1.
        var own = page.Skills[1];
        await page.EditSkillCommand.ExecuteAsync(own);
        var editor = page.SkillEditor!;
        await editor.Loading;
        // Changed elsewhere since it opened: saving asks to overwrite.
        await state.Api!.SaveSkillAsync(own.Id, new(own.Skill.Name, own.Title, own.Description, "Von woanders.", null));
        editor.Body = "Von hier.";
        dialogs.Answers.Enqueue(true);
        await editor.SubmitCommand.ExecuteAsync(null);
        Assert.Equal("Skill überschreiben?", dialogs.Asked.Single());
        await ui.Until(() => state.Skills[1].Body == "Von hier.");

        // A team skill cannot be changed directly. The editor proposes the change with the name
        // fixed, and submitting closes it with a notice that names the skill's author.
        await page.EditSkillCommand.ExecuteAsync(page.Skills[0]);
        await page.SkillEditor!.Loading;
        Assert.True(page.SkillEditor.Proposing && !page.SkillEditor.NameEditable);
        page.SkillEditor.Body = "So schreiben wir Briefe, kurz.";
        await page.SkillEditor.SubmitCommand.ExecuteAsync(null);
        Assert.Null(page.SkillEditor);
        Assert.Contains("chefin@praxis.de", page.Notice);

        // Skills[2] is s2. Switching it off also clears AutoUse on its row.
        await page.ToggleSkillOffCommand.ExecuteAsync(page.Skills[2]);
        await ui.Until(() => state.Skills[2].Off);
        Assert.False(page.Skills[2].AutoUse);

        dialogs.Answers.Enqueue(true);
        await page.DeleteSkillCommand.ExecuteAsync(page.Skills[2]);
        await ui.Until(() => state.Skills.Count == 2);
    }

    [Fact]
    public async Task A_skill_is_imported_replaced_exported_and_shared()
    {
        await ui.Enter();
        var md = Path.Combine(files, "SKILL.md");
        // A SKILL.md with front matter for name and description. The address in its body is looked
        // for again after the export below.
        File.WriteAllText(md, "---\nname: kunden\ndescription: Kundenpost\n---\n\nPost an info@kunde.de beantworten.\n");
        picker.Skill = md;
        await page.ImportSkillCommand.ExecuteAsync(null);
        await ui.Until(() => state.Skills.Count == 4);

        // The same name again, from a .zip with one more file: asks to replace, names the dropped file.
        var zip = Path.Combine(files, "kunden.zip");
        // The zip holds the same SKILL.md under a folder, plus an extra entry that the import
        // drops.
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            archive.CreateEntryFromFile(md, "kunden/SKILL.md");
            archive.CreateEntry("kunden/bild.png");
        }
        picker.Skill = zip;
        dialogs.Answers.Enqueue(true);
        await page.ImportSkillCommand.ExecuteAsync(null);
        // Replacing asks once and raises no alert, and the notice counts one dropped file.
        Assert.Equal(("Einen Skill mit diesem Namen gibt es schon. Ersetzen?", null), (dialogs.Asked.Single(), page.Alert));
        Assert.Equal(AgentTexts.ImportDropped(1), page.Notice);
        // The count stays at four because the import replaced the skill instead of adding one.
        await ui.Until(() => page.Skills.Count == 4);

        var imported = page.Skills.Single(s => s.Skill.Name == "kunden");
        // The export writes a folder named after the skill, with its SKILL.md inside the chosen
        // folder.
        picker.Folder = Path.Combine(files, "export");
        Directory.CreateDirectory(picker.Folder);
        await page.ExportSkillCommand.ExecuteAsync(imported);
        Assert.Contains("info@kunde.de", File.ReadAllText(Path.Combine(picker.Folder, "kunden", "SKILL.md")));

        // Personal data in the text: sharing asks first.
        dialogs.Answers.Enqueue(true);
        await page.ShareSkillCommand.ExecuteAsync(imported);
        // The share question is the last one asked, and the notice then names the team.
        Assert.Equal("Trotzdem teilen?", dialogs.Asked[^1]);
        Assert.Contains("Praxis", page.Notice);
    }

    [Fact]
    public void The_rules_name_skills_and_folders_and_decide_sharing()
    {
        // The name is trimmed and lower-cased, umlauts are spelled out (ü to ue, Ä to ae), spaces
        // become hyphens and punctuation is dropped.
        Assert.Equal("angebote-fuer-aerzte", AgentRules.SkillName("  Angebote für Ärzte! "));
        // An exportable name is lower case and has no doubled hyphen.
        Assert.Equal([true, false, false], new[] { "a-1", "A", "a--b" }.Select(AgentRules.ExportableName));
        // The folder name ignores a trailing separator. The tile letter skips leading space and is
        // upper-cased, and a blank name gets no letter.
        Assert.Equal(("Projekte", "É", ""), (AgentRules.FolderName("C:\\Daten\\Projekte\\"), AgentRules.TileLetter(" élan"), AgentRules.TileLetter(" ")));
        // The same on every run (string hashes are not): FNV-1a of "a".
        Assert.Equal(3826002220u % 360, (uint)AgentRules.TileHue("a"));
        var team = new Team { Email = "ich@praxis.de", TeamId = "p", Teams = [new TeamMembership { Id = "p", Name = "Praxis" }] };
        // Sharing needs both an email and a TeamId that is found among the memberships. Otherwise
        // the result is null.
        Assert.Equal(["Praxis", null, null], new[] { team, team with { TeamId = "q" }, team with { Email = "" } }.Select(AgentRules.ShareTeam));
        // Line breaks and runs of spaces collapse to single spaces, and the ends are trimmed.
        Assert.Equal("eine Zeile", AgentRules.OneLine(" eine\n  Zeile "));
    }

    /// <summary>
    /// The docx picks always return null. The skill and folder picks return whatever the test set
    /// in the fields before each command.
    /// </summary>
    private sealed class Picker : IFilePicker
    {
        public string? Folder, Skill;

        public Task<string?> OpenDocxAsync(string title) => Task.FromResult<string?>(null);
        public Task<string?> SaveDocxAsync(string title, string suggestedName) => Task.FromResult<string?>(null);
        public Task<string?> OpenSkillAsync(string title) => Task.FromResult(Skill);
        public Task<string?> PickFolderAsync(string title, string? startIn = null) => Task.FromResult(Folder);
    }
}
