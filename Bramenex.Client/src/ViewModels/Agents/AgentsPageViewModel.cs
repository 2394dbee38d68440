/*
 * Backs the agents and skills page: it builds agent cards and skill rows from ctx.State and
 * rebuilds them whenever a state change names Agents, Skills or Team. Opening an agent or skill
 * editor first asks whether unsaved edits may be discarded, then swaps in the new editor, and the
 * swap disposes the old one. Delete, export, import, share and toggle actions call the API and
 * turn expected errors into Alert text instead of letting them escape, while Notice carries
 * follow-up information. Dispose ends the state subscription and releases any open editors.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Bramenex.Client.Agents;
using Bramenex.Client.Api;
using Bramenex.Client.Platform;
using Bramenex.Client.ViewModels.Meetings;
using Bramenex.Client.Wire;
using Bramenex.Client.Wire.SkillBodies;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Agents;

/// <summary>Agenten und Skills.</summary>
public sealed partial class AgentsPageViewModel : PageViewModel, ILeaveGuard, IDisposable
{
    /// <summary>
    /// Shared access to state, API, dialogs, file picker and chats for this page and the editors it
    /// creates.
    /// </summary>
    private readonly AgentContext ctx;
    /// <summary>
    /// Set for the duration of one ShareAsync run, so a second share started meanwhile returns
    /// without doing anything.
    /// </summary>
    private bool sharing;
    /// <summary>
    /// Holds the state subscription made in the constructor, which Dispose releases.
    /// </summary>
    private readonly Watches watches = new();

    public AgentsPageViewModel(AgentContext ctx)
    {
        this.ctx = ctx;
        // Both lists are filled before subscribing, so they are never null when bound (HasSkills
        // reads Skills.Count).
        Agents = AgentsNow();
        Skills = SkillsNow();
        watches.On(ctx.State, p =>
        {
            if (p == "Agents") Agents = AgentsNow();
            // Skill rows also show which agents use them and the share target, so agent and team
            // changes rebuild them too.
            if (p is "Skills" or "Agents" or "Team") Skills = SkillsNow();
        });
    }

    public void Dispose()
    {
        watches.Dispose();
        // The change handlers only dispose replaced editors, so editors still open at teardown are
        // disposed here.
        AgentEditor?.Dispose();
        SkillEditor?.Dispose();
    }

    public override string Title => Texts.Nav_Agents;

    public string NewAgentText => "Neuer Agent";
    public string StartChatText => "Chat starten";
    public string EditText => "Bearbeiten";
    public string EditMoreText => "Bearbeiten …";
    public string DeleteMoreText => "Löschen …";
    public string TeamText => "Team";
    public string TeamManagedText => "Vom Team verwaltet";
    public string AutoText => "Auto";
    public string MoreText => "Mehr";
    public string SkillsTitle => "Skills";
    public string NewSkillText => "Neuer Skill";
    public string ImportText => "Importieren …";
    public string AutoUseText => "Von selbst nutzen";
    public string AutoUseHelp => "Wie in Claude: Bramenex nimmt diesen Skill von selbst, wenn die Aufgabe zu seiner Beschreibung passt.";
    public string SkillsIntro => "Ein Skill ist eine Anleitung für eine bestimmte Aufgabe, zum Beispiel „So schreiben wir Angebote“. Du gibst ihn einem Agenten oder wählst ihn im Chat dazu.";
    public string ViewText => "Ansehen …";
    public string ProposeText => "Änderung vorschlagen …";
    public string ExportText => "Exportieren …";

    [ObservableProperty]
    public partial IReadOnlyList<AgentCard> Agents { get; private set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSkills))]
    public partial IReadOnlyList<SkillRow> Skills { get; private set; }

    public bool HasSkills => Skills.Count > 0;

    [ObservableProperty]
    public partial string? Alert { get; set; }

    [ObservableProperty]
    public partial string? Notice { get; set; }

    [RelayCommand]
    private void DismissAlert() { Alert = null; }

    [RelayCommand]
    private void DismissNotice() { Notice = null; }

    [ObservableProperty]
    public partial AgentEditorViewModel? AgentEditor { get; private set; }

    partial void OnAgentEditorChanged(AgentEditorViewModel? oldValue, AgentEditorViewModel? newValue)
        // Dispose-and-Replace: der ausgetauschte Editor wird freigegeben.
        => oldValue?.Dispose();

    [ObservableProperty]
    public partial SkillEditorViewModel? SkillEditor { get; private set; }

    partial void OnSkillEditorChanged(SkillEditorViewModel? oldValue, SkillEditorViewModel? newValue)
        // Dispose-and-Replace – siehe OnAgentEditorChanged.
        => oldValue?.Dispose();

    public Task<bool> MayLeaveAsync()
        => MayDiscardAsync((AgentEditor?.HasChanges ?? false) || (SkillEditor?.HasChanges ?? false));

    // Testnaht: der Entscheid darf ohne Page geprüft werden.
    internal Task<bool> MayDiscardAsync(bool changed)
    {
        // Without changes nothing is lost, so leaving is allowed without showing a dialog.
        if (!changed) return Task.FromResult(true);
        return ctx.Dialogs.ConfirmAsync(new Confirmation(
            "Änderungen verwerfen?", "Was du hier geändert hast, ist dann weg.",
            "Verwerfen", Destructive: true));
    }

    [RelayCommand]
    private Task NewAgent() => OpenAgent(new Agent());

    [RelayCommand]
    private Task EditAgent(AgentCard card) => OpenAgent(card.Agent);

    private async Task OpenAgent(Agent agent)
    {
        // MayLeaveAsync checks both editors, so opening an agent while a skill has unsaved edits
        // also asks first.
        if (!await MayLeaveAsync()) return;
        AgentEditorViewModel? editor = null;
        // The variable is declared first so the close callback can capture it, and the callback
        // clears AgentEditor only if it still points at this editor. A late close from an editor
        // that has already been replaced therefore leaves the newer one open.
        editor = new(ctx, this, agent, () => { if (AgentEditor == editor) AgentEditor = null; });
        AgentEditor = editor;
    }

    [RelayCommand]
    private Task NewSkill() => OpenSkill(null);

    [RelayCommand]
    private Task EditSkill(SkillRow row) => OpenSkill(row.Skill);

    private async Task OpenSkill(Skill? skill)
    {
        if (!await MayLeaveAsync()) return;
        SkillEditorViewModel? editor = null;
        // Same capture-and-compare guard as for agents, so only the current skill editor can clear
        // itself.
        editor = new(ctx, this, skill, () => { if (SkillEditor == editor) SkillEditor = null; });
        SkillEditor = editor;
    }

    [RelayCommand]
    private Task StartChat(AgentCard card)
        => Attempt(() => ctx.Chats.StartChatAsync(card.Id));

    [RelayCommand]
    private async Task DeleteAgent(AgentCard card)
    {
        // Short-circuit: cards that cannot be deleted never show the confirmation dialog.
        if (card.CanDelete && await ConfirmDeleteAgent(card.Agent))
            await DeleteAgentNowAsync(card.Agent);
    }

    [RelayCommand]
    private async Task DeleteSkill(SkillRow row)
    {
        // Only the user's own skills reach the confirmation and delete.
        if (row.IsOwn && await ConfirmDeleteSkill(row.Skill))
            await DeleteSkillNowAsync(row.Skill);
    }

    [RelayCommand]
    private Task ShareSkill(SkillRow row) => ShareAsync(row.Skill);

    [RelayCommand]
    private Task ExportSkill(SkillRow row) => ExportAsync(row.Skill);

    [RelayCommand]
    private Task ImportSkill() => ImportAsync();

    [RelayCommand]
    private async Task ToggleSkillOff(SkillRow row)
    {
        // Attempt catches a failed call as Alert, so the rebuild below still runs and the row
        // shows whatever ctx.State holds.
        await Attempt(() => ctx.Api.SetSkillOffAsync(row.Id, row.AutoUse));
        // die Liste nach dem Schalten neu aufbauen
        Skills = SkillsNow();
    }

    internal Task<bool> ConfirmDeleteAgent(Agent agent) => ctx.Dialogs.ConfirmAsync(new Confirmation(
        AgentTexts.DeleteAgentTitle(agent.Name),
        "Seine Chats und Routinen bleiben, funktionieren danach aber nicht mehr.",
        "Löschen", Destructive: true));

    internal Task<bool> ConfirmDeleteSkill(Skill skill) => ctx.Dialogs.ConfirmAsync(new Confirmation(
        AgentTexts.DeleteSkillTitle(skill.Title),
        "Agenten und Chats, die ihn benutzen, arbeiten danach ohne ihn.",
        "Löschen", Destructive: true));

    internal Task DeleteAgentNowAsync(Agent agent)
        => Attempt(() => ctx.Api.DeleteAgentAsync(agent.Id));

    internal Task DeleteSkillNowAsync(Skill skill)
        => Attempt(() => ctx.Api.DeleteSkillAsync(skill.Id));

    internal async Task ExportAsync(Skill skill)
    {
        // A name that fails the export rule stops here with an Alert, before any folder picker
        // appears.
        if (!AgentRules.ExportableName(skill.Name))
        {
            Alert = AgentTexts.ExportName(skill.Name);
            return;
        }
        var folder = await ctx.Picker.PickFolderAsync(AgentTexts.ExportFolderTitle(skill.Name));
        // A cancelled folder picker ends the export silently.
        if (folder is null) return;
        await Attempt(() => ctx.ExportSkillAsync(skill, folder));
    }

    internal async Task ImportAsync()
    {
        var path = await ctx.Picker.OpenSkillAsync("Skill importieren: eine SKILL.md oder eine ZIP-Datei");
        // A null or empty path means the picker was cancelled.
        if (path is not { Length: > 0 }) return;
        Alert = null;
        Notice = null;
        try
        {
            ImportResult result;
            try
            {
                // The first attempt never replaces. Only a "conflict" error leads to the question,
                // and only after consent is the same file sent again with replace: true.
                result = await ctx.Api.ImportSkillAsync(path, replace: false);
            }
            catch (CoreException c) when (c.Code == "conflict")
            {
                if (!await ctx.Dialogs.ConfirmAsync(new Confirmation(
                        "Einen Skill mit diesem Namen gibt es schon. Ersetzen?",
                        "Er bekommt den importierten Text. Deine Agenten und Chats behalten ihn.",
                        "Ersetzen", Destructive: false))) return;
                // Errors from this retry fall to the outer catch, and declining above returns
                // without an Alert.
                result = await ctx.Api.ImportSkillAsync(path, replace: true);
            }
            // A positive Dropped count is reported as a Notice. Zero leaves Notice cleared.
            if (result.Dropped > 0) Notice = AgentTexts.ImportDropped(result.Dropped);
        }
        catch (CoreException c) { Alert = AgentTexts.Error(c); }
    }

    internal async Task ShareAsync(Skill skill)
    {
        // Returns quietly when a share is already running or ShareTeam yields no team for the
        // current state.
        if (sharing || AgentRules.ShareTeam(ctx.State.Team) is not { } team) return;
        sharing = true;
        Alert = null;
        Notice = null;
        try
        {
            var confirmed = false;
            // Runs at most twice: unconfirmed, then confirmed once the user agrees. A second
            // "personal_data" error with confirmed set skips the filter below and becomes an Alert
            // through the general catch.
            for (;;)
            {
                try
                {
                    var shared = await ctx.Api.ShareSkillAsync(skill.Id, confirmed);
                    Notice = shared.Pending
                        ? AgentTexts.SharedPending(skill.Title, team)
                        : AgentTexts.SharedPublished(skill.Title, team);
                    // Returning from inside the try still runs the finally, so sharing is reset on
                    // success, refusal and error alike.
                    return;
                }
                // nur der Nutzer darf den Einwand entkräften
                catch (CoreException c) when (c.Code == "personal_data" && !confirmed)
                {
                    if (!await ctx.Dialogs.ConfirmAsync(new Confirmation(
                            "Trotzdem teilen?",
                            "Im Text steht etwas, das wie eine Versichertennummer oder IBAN aussieht. Skills sind Anleitungen und enthalten keine Daten über Patienten, Kunden oder andere Personen.",
                            "Trotzdem teilen", Destructive: false))) return;
                    confirmed = true;
                }
            }
        }
        catch (CoreException c) when (c.Code == "invalid")
        {
            // der Name ist schon belegt
            Alert = AgentTexts.ShareTaken(skill.Name);
        }
        catch (CoreException c) { Alert = AgentTexts.Error(c); }
        finally { sharing = false; }
    }

    /// <summary>
    /// Clears Alert before running so an earlier error does not linger. Only core, IO and access
    /// errors are caught, and anything else propagates to the caller.
    /// </summary>
    private async Task Attempt(System.Func<Task> action)
    {
        Alert = null;
        try { await action(); }
        catch (System.Exception e) when (
            e is CoreException or System.IO.IOException or System.UnauthorizedAccessException)
        { Alert = AgentTexts.Error(e); }
    }

    /// <summary>
    /// For example, an agent with an empty description gets the placeholder text with the following
    /// flag false. With zero connectors or skills the matching text is empty rather than a count of
    /// nothing.
    /// </summary>
    private List<AgentCard> AgentsNow()
        => ctx.State.Agents.Select(a => new AgentCard(
            a,
            a.Description.Length == 0 ? "Noch keine Beschreibung" : a.Description,
            a.Description.Length > 0,
            AgentRules.TileHue(a.Id),
            AgentRules.TileLetter(a.Name),
            AgentRules.FolderName(a.Folder),
            ConnectorsText: a.Connectors.Count == 0 ? "" : AgentTexts.Connectors(a.Connectors.Count),
            SkillsText: a.Skills.Count == 0 ? "" : AgentTexts.Skills(a.Skills.Count)))
            .ToList();

    private List<SkillRow> SkillsNow()
    {
        // Computed once per rebuild and reused for every row's share text.
        var team = AgentRules.ShareTeam(ctx.State.Team);
        return ctx.State.Skills.Select(s =>
        {
            // An empty ConflictOf means no conflict. An id that matches no skill in state also
            // gives an empty conflict text.
            var original = s.ConflictOf.Length == 0 ? null
                : ctx.State.Skills.FirstOrDefault(o => o.Id == s.ConflictOf);
            // Agents whose skill list contains this id. With two such agents, UsedBy receives both
            // names.
            var users = ctx.State.Agents.Where(a => a.Skills.Contains(s.Id)).Select(a => a.Name).ToList();
            // The share text appears only for the user's own skills and only when a share team
            // exists, and is otherwise empty.
            return new SkillRow(
                s,
                original is null ? "" : AgentTexts.ConflictOf(original.Title),
                users.Count == 0 ? "" : AgentTexts.UsedBy(users),
                AgentRules.IsOwn(s) && team is not null ? AgentTexts.ShareWith(team) : "");
        }).ToList();
    }
}
