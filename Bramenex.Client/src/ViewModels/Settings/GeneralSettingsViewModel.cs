using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bramenex.Client.Api;
using Bramenex.Client.Chats;
using Bramenex.Client.Settings;
using Bramenex.Client.ViewModels.Meetings;
using Bramenex.Client.Wire;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Bramenex.Client.ViewModels.Settings;

/// <summary>The General settings page: appearance, the builtin Agent's mode and effort, running in the
/// background, advanced, and updates.</summary>
public sealed partial class GeneralSettingsViewModel : ObservableObject, System.IDisposable
{
    readonly SettingsContext ctx;
    readonly Watches watches = new();
    /// <summary>
    /// Set while Sync or the start-at-login re-read assigns properties, so the change handlers
    /// don't treat those assignments as user edits and save them.
    /// </summary>
    bool syncing;
    /// <summary>
    /// The edited Agent that has not yet been matched by the store; while set, the controls read it
    /// instead of the store.
    /// </summary>
    Agent? saving;
    /// <summary>
    /// Count of unfinished saves. The Agents watch clears the edit only when this is zero, so an
    /// earlier save's broadcast cannot drop a later edit.
    /// </summary>
    int inFlight;
    bool settingExpert;

    /// <summary>The latest Agent save; callers can await it.</summary>
    public Task Saving { get; private set; } = Task.CompletedTask;

    /// <summary>Last switch either way; the concurrent callers just join it.</summary>
    public Task ExpertChanging { get; private set; } = Task.CompletedTask;

    public GeneralSettingsViewModel(SettingsContext ctx)
    {
        this.ctx = ctx;
        Appearances =
        [
            new("system", SettingsTexts.General_System),
            new("light", SettingsTexts.General_Light),
            new("dark", SettingsTexts.General_Dark),
        ];
        Modes =
        [
            new("manual", SettingsTexts.General_Manual),
            new("auto", SettingsTexts.General_Auto),
        ];
        List<Choice> ladder = [];
        ladder.AddRange(Bramenex.Client.Chats.EffortLevels.All
            .Select(level => new Choice(level.Value, level.Title)));
        Efforts = ladder;
        Updates = ctx.Updates();
        // Read under the guard, so showing the stored value does not write it back.
        syncing = true;
        StartAtLogin = ctx.StartAtLogin.Enabled;
        syncing = false;
        // SetExpert sets the toggle without sending it back to the server.
        SetExpert(ctx.State.MeetingSettings.Expert);
        Sync();

        watches.On(ctx.State, property =>
        {
            // With no save outstanding, the store now holds the latest Agent, so the controls can
            // go back to reading it.
            if (property == "Agents" && inFlight == 0) saving = null;
            if (property is "Agents" or "DefaultModel" or "Connections") Sync();
            if (property == "MeetingSettings") SetExpert(ctx.State.MeetingSettings.Expert);
        });
        watches.On(ctx.Setup, property => { if (property == nameof(SetupModel.Models)) Sync(); });
        // Models load in the background; the Models watch re-runs Sync so ShowEffort updates when
        // they arrive.
        Refreshing = ctx.Setup.RefreshModelsAsync();
    }

    public void Dispose()
    {
        watches.Dispose();
        (Updates as System.IDisposable)?.Dispose();
    }

    SetupModel Setup => ctx.Setup;

    /// <summary>Models populating in the background: the effort control depends on them. Awaitable.</summary>
    public Task Refreshing { get; }

    void Sync()
    {
        syncing = true;
        try
        {
            var stored = ctx.Setup.Settings.Get("appearance");
            // An unknown or missing stored value falls back to the first entry, "system".
            Appearance = Appearances.FirstOrDefault(a => a.Value == stored) ?? Appearances[0];
            var agent = AgentNow;
            // A null Auto counts as auto. Index 1 is "auto" and index 0 is "manual".
            Mode = agent is null ? null : Modes[agent.Auto != false ? 1 : 0];
            // An effort the ladder doesn't list falls back to the first level.
            Effort = agent is null ? null : Efforts.FirstOrDefault(e => e.Value == agent.Effort) ?? Efforts[0];
        }
        finally
        {
            syncing = false;
        }
        // Raised after the try block because these depend on the store and the models, not on the
        // choice setters.
        OnPropertyChanged(nameof(ShowNewChats));
        OnPropertyChanged(nameof(ShowEffort));
    }

    // MARK: Appearance (this device, not the vault)
    public string AppearanceHeading => SettingsTexts.General_Appearance;
    public string LookLabel => SettingsTexts.General_Look;
    public IReadOnlyList<Choice> Appearances { get; }

    // MARK: The builtin Agent — the choices edit `saving` ("the edited Agent") and every save replaces
    // the whole Agent.

    [ObservableProperty] Choice? appearance;

    /// <summary>The Agent the controls edit: an in-flight edit rides this rather than the store, whose own
    /// arrives only after the save.</summary>
    Agent? AgentNow => saving ?? ctx.State.BuiltinAgent;
    public bool ShowNewChats => ctx.State.BuiltinAgent is not null;
    public string NewChatsHeading => SettingsTexts.General_NewChats;
    public string NewChatsFooter => SettingsTexts.General_NewChatsFooter;
    public string ModeLabel => SettingsTexts.General_Mode;
    public string EffortLabel => SettingsTexts.General_Effort;
    public IReadOnlyList<Choice> Modes { get; }
    public IReadOnlyList<Choice> Efforts { get; }

    [ObservableProperty] Choice? mode;
    [ObservableProperty] Choice? effort;

    /// <summary>Whether the Agent's model takes an effort setting (SettingsRules.TakesEffort).</summary>
    public bool ShowEffort
    {
        get
        {
            var agent = AgentNow;
            return agent is not null && SettingsRules.TakesEffort(agent, ctx.State.DefaultModel,
                ctx.State.Connections, Setup.Models);
        }
    }

    [ObservableProperty] public partial string? AgentError { get; private set; }

    async Task Save(System.Func<Agent, Agent> change)
    {
        if (AgentNow is not { } current) return;
        var changed = change(current);
        if (changed == current) return; // change is pure; only a real edit is worth saving
        // Track the edit until the store reports it (the Agents watch clears it) — clearing the moment the
        // write lands would snap toggled choices back; it is also cleared here once the store already
        // holds the new shape.
        saving = changed;
        AgentError = null;
        inFlight++;
        // Clear only if no later edit has replaced this one and the store already shows it;
        // otherwise the Agents watch clears it.
        try { await ctx.Setup.Api().SaveAgentAsync(changed); if (saving == changed && SameChoice(ctx.State.BuiltinAgent, changed)) saving = null; }
        catch (System.Exception error) when (error is not System.OperationCanceledException) { AgentError = ErrorTexts.For(error); if (saving == changed) saving = null; }
        finally { inFlight--; }
        // Re-reads the choices so they show either the saved edit or the restored stored values.
        Sync();
    }

    /// <summary>The stored Agent caught up with the edit.</summary>
    static bool SameChoice(Agent? a, Agent b) => a is not null && a.Auto == b.Auto && a.Effort == b.Effort;

    partial void OnAppearanceChanged(Choice? value)
    {
        // A null choice is ignored, since there is nothing to store.
        if (syncing || value is null) return;
        // The appearance is this device's setting, not the vault's.
        ctx.Setup.Settings.Set("appearance", value.Value);
        ctx.Appearance.Apply(value.Value);
    }

    partial void OnModeChanged(Choice? value)
    {
        // The "auto" choice sets Auto to true and "manual" sets it to false. Saving exposes the
        // save so callers can await it.
        if (!syncing && value is not null) Saving = Save(agent => agent with { Auto = value.Value == "auto" });
    }

    partial void OnEffortChanged(Choice? value)
    {
        if (!syncing && value is not null) Saving = Save(agent => agent with { Effort = value.Value });
    }

    // MARK: Running in the background
    public bool ShowBackground => ctx.StartAtLogin.Available;
    public string BackgroundHeading => SettingsTexts.General_Background;
    public string StartAtLoginText => PlatformTexts.StartAtLogin(null);
    /// <summary>What closing the window means depends on whether there's a tray icon to go to.</summary>
    public string BackgroundFooter => ctx.TrayIcon() ? SettingsTexts.General_BackgroundFooter : SettingsTexts.General_BackgroundFooter_NoIcon;

    [ObservableProperty] bool startAtLogin;
    [ObservableProperty] public partial string? BackgroundError { get; private set; }

    partial void OnStartAtLoginChanged(bool value)
    {
        if (syncing) return;
        // The toggle is re-read from the platform so it shows the actual state whether or not the
        // change succeeded.
        BackgroundError = ctx.StartAtLogin.SetEnabled(value) ? null : SettingsTexts.General_StartAtLoginFailed;
        syncing = true;
        try { StartAtLogin = ctx.StartAtLogin.Enabled; }
        finally { syncing = false; }
    }

    // MARK: Advanced
    public string ExpertHeading => SettingsTexts.General_Expert;
    public string ExpertText => SettingsTexts.General_ExpertSwitch;
    public string ExpertFooter => SettingsTexts.General_ExpertFooter;

    [ObservableProperty] bool expert;
    [ObservableProperty] public partial string? ExpertError { get; private set; }

    /// <summary>Syncing without writing.</summary>
    void SetExpert(bool on) { settingExpert = true; try { Expert = on; } finally { settingExpert = false; } }

    /// <summary>The server broadcasts the change, so the store picks it up; a rejected write snaps the
    /// toggle back.</summary>
    async Task ChangeExpert(bool on)
    {
        ExpertError = null;
        try { await ctx.Setup.Api().SetMeetingSettingsAsync(new(null, null, null, on, null)); }
        catch (System.Exception error) { ExpertError = ErrorTexts.For(error); SetExpert(ctx.State.MeetingSettings.Expert); }
    }

    partial void OnExpertChanged(bool value)
    {
        // Only user toggles write; SetExpert skips this.
        if (!settingExpert) ExpertChanging = ChangeExpert(value);
    }

    // `object?` because this assembly doesn't see the platform's updater types.
    public object? Updates { get; }
}
