using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Agents;
using Bramenex.Client.Api;
using Bramenex.Client.Chats;
using Bramenex.Client.Navigation;
using Bramenex.Client.ViewModels.Meetings;
using Bramenex.Client.Wire;
using static Bramenex.Client.Agents.AgentRules;
using static Bramenex.Client.Agents.AgentTexts;

namespace Bramenex.Client.ViewModels.Agents;

/// <summary>
/// Edit an Agent without leaving the Agents list.
/// </summary>
public sealed partial class AgentEditorViewModel : ObservableObject, IDisposable
{
    // MARK: trivial properties
    public string Heading => IsNew ? "Neuer Agent" : original.Name;
    public int Hue => TileHue(original.Id);
    public bool IsBuiltin => original.Builtin;
    public string LockedText => "Dein Team verwaltet diesen Agenten. Du kannst nur Ordner, Konnektoren, Modus und Aufwand ändern.";
    public string NameLabel => "Name"; public string DescriptionPrompt => "Wobei hilft dieser Agent?";
    public string ModelLabel => "Modell"; public string EffortLabel => "Aufwand";
    public string InstructionsHeader => "So soll er arbeiten";
    public string FolderLabel => "Ordner auf diesem PC"; public string RemoveFolderText => "Entfernen"; public string ChooseFolderText => "Wählen …";
    public string FolderFooter => "Mit einem Ordner kann der Agent dort Dateien lesen und anlegen. Neue Chats mit ihm beginnen in diesem Ordner.";
    public string ConnectorsHeader => "Konnektoren";
    public string NoConnectorsText => "Andere Dienste verbindest du in den Einstellungen unter"; public string NoConnectorsLink => "„Konnektoren“";
    public string SkillsHeader => "Skills"; public string MissingSkillText => "Fehlender Skill"; public string RemoveText => "Entfernen";
    public string SkillsFooter => Locked ? "Die Skills eines Team-Agenten legt dein Team fest." : AgentTexts.SkillsFooter(3);
    public string ModeLabel => "Modus"; public string ManualText => "Manuell"; public string AutoText => "Auto";
    public string ModeFooter => 
        "Modus und Aufwand gelten für neue Chats und die Routinen dieses Agenten. " +
        "Manuell: Der Agent fragt dich vor jeder Änderung. " +
        "Auto: Eine automatische Prüfung sieht sich jede Änderung an, der Agent fragt nur bei Bedenken. " +
        "Routinen können nur im Auto-Modus etwas ändern, weil dann niemand zum Fragen da ist.";
    public string DeleteText => "Agent löschen …"; public string CancelText => "Abbrechen"; public string SaveText => "Sichern";

    // MARK: stored state
    private readonly AgentContext ctx; private readonly AgentsPageViewModel page;
    private readonly Agent original; // what the list knows, including its name — where names are shown
    private readonly Action close;

    public Task Loading { get; }
    Watches watches = new();
    IReadOnlyList<ModelInfo> models = [];
    /// <summary>
    /// Shared by every editor. Effort is matched by Value, never by instance.
    /// </summary>
    private static readonly Choice[] Efforts = EffortLevels.All.Select(l => new Choice(l.Value, l.Title)).ToArray();

    [ObservableProperty, NotifyPropertyChangedFor(nameof(Letter), nameof(CanSave))] string name;
    [ObservableProperty] string description;
    [ObservableProperty] string instructions;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasFolder), nameof(FolderText))] string folder;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsManual))] bool isAuto;
    public string Letter => TileLetter(Name);

    public bool IsManual { get => !IsAuto; set => IsAuto = !value; }


    // MARK: Folder
    // Where the agent works on this PC: chats with it start here, and the permission check does not ask first.
    public bool HasFolder => Folder.Length > 0;
    public string FolderText => HasFolder ? Folder : "Kein Ordner";

    // MARK: Model
    // Which model handles the work. Without one this PC or another device decides what is best.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasModels))] public partial IReadOnlyList<Choice> ModelChoices { get; private set; }
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowEffort))] Choice model;
    public bool HasModels => models.Count > 0;
    public IReadOnlyList<Choice> EffortChoices => Efforts;

    // MARK: Effort
    // How thoroughly the agent works where the model has that setting; the default works everywhere.
    [ObservableProperty] Choice effort;
    /// <summary>
    /// Judged for the agent with the model chosen now, not the saved one.
    /// </summary>
    public bool ShowEffort => TakesEffort(original with { Model = Model.Value }, ctx.State.DefaultModel, ctx.State.Connections, models);

    // MARK: Connectors
    // Which connectors this agent runs with. A new chat uses this default, an open chat keeps what it has.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasConnectors), nameof(NoConnectors))]
    public partial IReadOnlyList<ToggleRow> Connectors { get; private set; }
    readonly List<string> connectorsChosen;
    public bool HasConnectors => Connectors.Count > 0;
    public bool NoConnectors => Connectors.Count == 0;

    // MARK: Skills
    // Which skills this agent applies on top of what it always loads itself. No skill is chosen by default.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowSkills))] public partial IReadOnlyList<ToggleRow> Skills { get; private set; } = [];
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ShowSkills))] public partial IReadOnlyList<string> MissingSkills { get; private set; } = [];
    readonly List<string> skillsChosen; // in selection order
    public bool ShowSkills => Skills.Count > 0 || MissingSkills.Count > 0;

    // MARK: Saving && Error
    [ObservableProperty] public partial string? Error { get; private set; }
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSave)), NotifyCanExecuteChangedFor(nameof(DeleteCommand))] public partial bool Busy { get; private set; }
    bool Idle => !Busy;

    // MARK: computed properties

    public bool IsNew => original.Id.Length == 0;
    public bool Locked => original.Managed;
    public bool Unlocked => !Locked;
    public bool CanDelete => !IsNew && original.CanDelete;
    /// <summary>
    /// A name of only spaces cannot be saved, and the saved name is trimmed.
    /// </summary>
    public bool CanSave => !Busy && Name.Trim().Length > 0;
    public bool HasChanges =>
        Name != original.Name || Description != original.Description || Instructions != original.Instructions
        || Folder != original.Folder || IsAuto != original.Auto || Model.Value != original.Model
        || Effort.Value != original.Effort
        // A different set of connectors or a different order of skills is a change to save.
        || new HashSet<string>(connectorsChosen).SetEquals(original.Connectors) is false
        || skillsChosen.SequenceEqual(original.Skills) is false;

    // The agent as the editor leaves it — with the model's own team values kept as they are.
    private Agent ToSave()
    {
        // Only connectors that still exist — a stale answer is never saved.
        var current = connectorsChosen.Where(id => ctx.State.Connectors.Any(c => c.Id == id)).ToList();

        // A team agent takes only folder, connectors, mode and effort from the editor, matching
        // LockedText.
        if (Locked)
            return original with { Folder = Folder, Connectors = current, Auto = IsAuto, Effort = Effort.Value }; // the team owns the rest

        return original with
        {
            Name = Name.Trim(),
            Description = Description,
            Instructions = Instructions,
            Model = Model.Value,
            Effort = Effort.Value,
            Folder = Folder,
            Connectors = current,
            Skills = [.. skillsChosen],
            Auto = IsAuto,
        };
    }

    // MARK: methods
    public AgentEditorViewModel(AgentContext ctx, AgentsPageViewModel page, Agent agent, Action close)
    {
        (this.ctx, this.page, original, this.close) = (ctx, page, agent, close);
        (Name, Description, Instructions, Folder, IsAuto) = (agent.Name, agent.Description, agent.Instructions, agent.Folder, agent.Auto);
        connectorsChosen = [.. agent.Connectors];
        skillsChosen = [.. agent.Skills];
        // An effort value not among the levels falls back to the first level.
        Effort = Efforts.FirstOrDefault(e => e.Value == agent.Effort) ?? Efforts[0];
        ModelChoices = ModelsNow(agent.Model);
        // ModelsNow always puts the default entry first and adds the chosen id when no loaded
        // model has it, so First always finds a match here, even before the models have loaded.
        Model = ModelChoices.First(c => c.Value == agent.Model);
        Connectors = ConnectorsNow();
        RebuildSkills();
        watches.On(ctx.State, p =>
        {
            // Reacts to the state's property names as strings, so they must match exactly.
            if (p is "Connectors")
                Connectors = ConnectorsNow();
            if (p is "Skills" or "Agents")
                RebuildSkills();
            if (p is "DefaultModel" or "Connections")
                RebuildModels();
        });
        // Until this finishes, models is empty. Only the default and any unavailable entry are
        // offered, and HasModels is false.
        Loading = LoadModelsAsync();
    }

    public void Dispose() => watches.Dispose();

    private async Task LoadModelsAsync()
    {
        models = await ctx.ModelsAsync();
        RebuildModels();
    }

    private void RebuildModels()
    {
        var chosen = Model.Value;
        ModelChoices = ModelsNow(chosen);
        // The rebuilt list holds new entries, so the choice is looked up again by value. Capturing
        // chosen before replacing the list keeps the selection.
        Model = ModelChoices.First(c => c.Value == chosen);
        // Model may compare equal and raise nothing, but the loaded models changed, so these are
        // raised explicitly.
        OnPropertyChanged(nameof(HasModels));
        OnPropertyChanged(nameof(ShowEffort));
    }

    // Linked accounts prefix the name — the same model runs on more than one of them.
    private List<Choice> ModelsNow(string chosen)
    {
        // "" means the default — what this PC would use — so its own choice can be left as it is.
        var defaultModel = ctx.State.DefaultModel;
        var list = new List<Choice>()
        {
            new("", defaultModel.Length == 0 ? "Standard" : ModelStandardNamed(NameOf(defaultModel)))        
        };

        // Keeps a saved model that is no longer offered as its own entry, so opening the editor
        // does not silently switch models.
        if (chosen.Length > 0 && models.All(m => m.Id != chosen))
            list.Add(new(chosen, ModelUnavailable(NameOf(chosen))));

        // The connection name is prefixed only when models come from more than one connection.
        var multiple = models.Select(m => m.ConnectionId).Distinct().Count() > 1;
        
        foreach (var m in models)
        {
            var name = m.Name.Length > 0 ? m.Name : m.Id;
            if (multiple)
                name = (ctx.State.Connections.FirstOrDefault(c => c.Id == m.ConnectionId)?.Name ?? m.ConnectionId) + ": " + name;
            // Empty parts are dropped, so the separator appears only when there is something to
            // add.
            var extras = (new[] { m.Recommended ? "Empfohlen" : "", AgentTexts.Cost(m.Cost) }).Where(x => x.Length > 0).ToList();
            list.Add(new(m.Id, extras.Count == 0 ? name : name + "  ·  " + string.Join(" · ", extras)));
        }
        return list;
    }

    /// <summary>
    /// Without a listed name, the id is shown from after its first '/'. "acme/model-x" becomes
    /// "model-x". An id without '/' is shown whole, because IndexOf returns -1.
    /// </summary>
    private string NameOf(string id) => models.FirstOrDefault(m => m.Id == id)?.Name is {Length: > 0} name ? name : id[(id.IndexOf('/') + 1)..];

    private List<ToggleRow> ConnectorsNow() => ctx.State.Connectors.Select(c => new ToggleRow(c.Id, c.Name, c.Blocked ? SettingsTexts.Connectors_Blocked : "", r =>
    {
        Toggle(connectorsChosen, r);
    }) { IsOn = connectorsChosen.Contains(c.Id), Locked = c.Blocked }).ToList();

    private void RebuildSkills()
    {
        // Falls back to the agent the editor opened with when the list no longer holds it.
        var had = ctx.State.Agents.FirstOrDefault(a => a.Id == original.Id)?.Skills ?? original.Skills;
        // A chosen skill that no longer exists is dropped unless the agent as the list holds it
        // already had it. Those stay chosen and show as missing skills, so a saved choice is never
        // lost quietly.
        skillsChosen.RemoveAll(id => ctx.State.Skills.All(s => s.Id != id) && !had.Contains(id));
        Skills = ctx.State.Skills.Select(s => new ToggleRow(s.Id, s.Title, s.Description, r =>
        {
            Toggle(skillsChosen, r);
            UpdateSkillLimits();
        }) { IsOn = skillsChosen.Contains(s.Id) }).ToList();
        MissingSkills = skillsChosen.Where(id => ctx.State.Skills.All(s => s.Id != id)).ToList();
        UpdateSkillLimits();
    }

    private void UpdateSkillLimits()
    {
        foreach (var row in Skills)
            row.IsEnabled = !Locked && (row.IsOn || skillsChosen.Count < 3);
    }

    static void Toggle(List<string> ids, ToggleRow row)
    {
        if (!row.IsOn) { ids.Remove(row.Id); return; }
        // Adds only at the end and never twice, which keeps skillsChosen in selection order
        // without duplicates.
        if (!ids.Contains(row.Id)) ids.Add(row.Id);
    }

    /// <summary>
    /// Ignored for a team agent, whose skills the team owns.
    /// </summary>
    [RelayCommand] private void RemoveMissing(string id) { if (Locked) return; skillsChosen.Remove(id); MissingSkills = [.. MissingSkills.Where(m => m != id)]; UpdateSkillLimits(); }
    
    [RelayCommand]
    private async Task ChooseFolder()
    {
        // The picker starts in the current folder only when one is set.
        var folder = await ctx.Picker.PickFolderAsync("Ordner für den Agenten wählen", HasFolder ? Folder : null);
        // null means the picker was cancelled, and the folder stays as it was.
        if (folder != null) Folder = folder;
    }
    
    /// <summary>
    /// An empty folder means none, and HasFolder tests for that.
    /// </summary>
    [RelayCommand] private void RemoveFolder() => Folder = "";

    // Leaves the editor for the connector settings, after asking whether unsaved changes may be discarded.
    [RelayCommand]
    private async Task OpenConnectors()
    {
        if (await page.MayDiscardAsync(HasChanges))
        {
            // Closing first means the navigation leaves no open editor behind.
            close();
            ctx.Nav.Navigate(new Route.Settings(SettingsPane.Connectors));
        }
    }

    // Close, after asking whether unsaved changes may be discarded.
    [RelayCommand] private async Task Cancel() { if (await page.MayDiscardAsync(HasChanges)) close(); }

    // Save and close.
    [RelayCommand]
    private async Task Save()
    {
        // Busy is part of CanSave, so a second save while one is running does nothing.
        if (!CanSave) return;
        
        Busy = true;
        Error = null;
        // Closes only on success. On a CoreException the editor stays open with the error. Busy is
        // reset either way.
        try { await ctx.Api.SaveAgentAsync(ToSave()); close(); }
        catch (CoreException ex) { Error = AgentTexts.Error(ex); }
        finally { Busy = false; }
    }

    // Asks first; the Agents page does the deleting.
    [RelayCommand(CanExecute = nameof(Idle))]
    private async Task Delete()
    {
        // Busy is checked again because the command's CanExecute can lag behind. A new agent
        // cannot be deleted.
        if (Busy || !CanDelete || !await page.ConfirmDeleteAgent(original)) return;
        // The editor closes before the page deletes, so it never shows an agent that is gone.
        close();
        await page.DeleteAgentNowAsync(original);
    }
}
