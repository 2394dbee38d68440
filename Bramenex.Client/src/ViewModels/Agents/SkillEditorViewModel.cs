using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Agents;
using Bramenex.Client.Api;
using Bramenex.Client.Platform;
using Bramenex.Client.Wire;
using Bramenex.Client.Wire.SkillBodies;

namespace Bramenex.Client.ViewModels.Agents;

/// Editing a personal skill, or proposing one, or just reading one.
public sealed partial class SkillEditorViewModel : ObservableObject, IDisposable
{
    private readonly AgentContext ctx;
    private readonly AgentsPageViewModel page;
    private readonly Skill? skill;
    private readonly Action close;
    /// <summary>
    /// Baseline for Changed. For a new skill it stays empty, so any typed title, description or
    /// body counts as a change.
    /// </summary>
    private (string Title, string Description, string Body) loaded = ("", "", "");
    /// <summary>
    /// Hash of the version fetched when the editor opened. An update sends it as BaseSha256; it
    /// stays empty for a new skill.
    /// </summary>
    private string loadedSha256 = "";
    /// <summary>
    /// Once true, title edits no longer rewrite Name.
    /// </summary>
    private bool nameTouched;
    /// <summary>
    /// True only while OnTitleChanged writes Name, so OnNameChanged does not take that write as the
    /// member's own.
    /// </summary>
    private bool namingFromTitle;

    public SkillEditorViewModel(
        AgentContext ctx, AgentsPageViewModel page, Skill? skill, Action close)
    {
        this.ctx = ctx;
        this.page = page;
        this.skill = skill;
        this.close = close;
        // Started but not awaited. Callers await Loading, and a reload replaces it.
        Loading = LoadAsync();
    }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSubmit), nameof(Changed), nameof(ShareEnabled), nameof(ShareHint))]
    public partial string Title { get; set; } = "";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSubmit), nameof(Changed), nameof(ShareEnabled), nameof(ShareHint))]
    public partial string Description { get; set; } = "";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSubmit), nameof(Changed), nameof(ShareEnabled), nameof(ShareHint))]
    public partial string Body { get; set; } = "";

    /// Prefilled from the title until the user types their own.
    [ObservableProperty]
    public partial string Name { get; set; } = "";

    [ObservableProperty]
    public partial string Reason { get; set; } = "";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSubmit), nameof(NameEditable))]
    public partial bool Loaded { get; private set; }

    /// <summary>
    /// A proposal cannot rename the skill, and nothing is editable before the load.
    /// </summary>
    public bool NameEditable => Loaded && !Proposing;

    [ObservableProperty]
    public partial string? Error { get; private set; }

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(DeleteCommand), nameof(ExportCommand), nameof(ShareCommand))]
    [NotifyPropertyChangedFor(nameof(CanSubmit), nameof(ShareEnabled))]
    public partial bool Busy { get; private set; }

    /// Set when the reload after a 409 did not arrive: the next submit tries the reload again.
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanSubmit))]
    public partial bool ReloadPending { get; private set; }

    public Task Loading { get; private set; }
    public bool IsNew => skill is null;
    /// The member's own: edited, shared, exported, deleted.
    public bool IsOwnSkill => skill is not null && AgentRules.IsOwn(skill);
    /// Proposed, not saved: Submit and its job are different.
    public bool Proposing => skill is not null && !AgentRules.IsOwn(skill);
    public string Heading => skill?.Title ?? "Neuer Skill";
    public string TitleLabel => "Titel";
    public string TitlePrompt => "Angebote schreiben";
    public string DescriptionLabel => "Wofür ist er da?";
    public string DescriptionPrompt => "Wenn ein Angebot für einen Kunden entstehen soll";
    public string DescriptionFooter => "Die Beschreibung sagt dem Agenten, wann der Skill passt.";
    public string BodyLabel => "Anleitung";
    public string ReasonLabel => "Warum?";
    public string ReasonPrompt => "Optional, eine Zeile";
    public string ProposeFooter => AgentTexts.ProposeFooter(skill?.Author ?? "");
    public string NameLabel => "Kurzname";

    public string NameFooter =>
        "Unter diesem Namen landet der Skill beim Exportieren als Ordner mit einer SKILL.md. " +
        "Nur Kleinbuchstaben, Ziffern und Bindestriche.";

    public string DeleteText => "Skill löschen …";
    public string ExportText => "Exportieren …";
    public string CancelText => "Abbrechen";
    public string SubmitText => Proposing ? "Vorschlagen" : "Sichern";

    public string ShareText => IsOwnSkill && AgentRules.ShareTeam(ctx.State.Team) is { } team
        ? AgentTexts.ShareWith(team)
        : "";

    public bool CanShareSkill => ShareText.Length > 0;

    /// What is on screen would leave, not what ships: a second copy of a half-typed skill
    /// beside the one the team has is worse than the friction.
    public bool ShareEnabled => !Changed && !Busy;

    public string ShareHint => Changed
        ? "Sichere zuerst deine Änderungen; geteilt wird der gesicherte Skill."
        : "";

    /// <summary>
    /// A new skill's name is compared against "", so a prefilled name already counts. A reason of
    /// only spaces does not count.
    /// </summary>
    public bool HasChanges => Changed
        || Name != (skill?.Name ?? "")
        || Reason.Trim().Length > 0;

    private bool Idle => !Busy;

    /// <summary>
    /// Tuple equality compares each string by value, so whitespace-only edits count as changes.
    /// </summary>
    public bool Changed => (Title, Description, Body) != loaded;

    /// <summary>
    /// ReloadPending bypasses the field checks: after a failed load the fields may be empty, and
    /// that submit only reloads. A proposal must differ from the loaded version.
    /// </summary>
    public bool CanSubmit => !Busy && (ReloadPending
        || (Loaded && Description.Trim().Length > 0 && Body.Trim().Length > 0 &&
            (Proposing ? Changed : Title.Trim().Length > 0)));

    private async Task LoadAsync()
    {
        if (skill is null) // New.
        {
            Loaded = true;
            return;
        }
        Name = skill.Name;
        // Set before the fetch so that the tuple assignment below cannot feed the title into Name.
        nameTouched = true; // From the wire, not from the title.
        try
        {
            Skill fresh = await ctx.Api.GetSkillAsync(skill.Id);
            loaded = (fresh.Title, fresh.Description, fresh.Body);
            // The token is the version open: the submit names it,
            // not the listed one, which can be a second ago on a team that shares its folder.
            loadedSha256 = fresh.Sha256;
            (Title, Description, Body) = loaded;
            Loaded = true;
        }
        catch (CoreException ex)
        {
            // Loaded stays false, so CanSubmit stays false unless ReloadPending is set.
            Error = AgentTexts.Error(ex); // Fields stay empty, no Sichern.
        }
    }

    [RelayCommand]
    private async Task Cancel()
    {
        if (await page.MayDiscardAsync(HasChanges))
            close();
    }

    [RelayCommand]
    private async Task Submit()
    {
        // Submit has no CanExecute, so the command can still arrive while busy or unloaded.
        if (!CanSubmit) return;
        Busy = true;
        Error = null;
        try
        {
            // A reload after a conflict that did not arrive is tried again first.
            if (ReloadPending)
            {
                await ReloadAfterConflictAsync();
                // The reload replaces the fields, so this click saves nothing. The member sees the
                // new version first.
                return;
            }
            if (Proposing)
                await ProposeAsync();
            else
                await SaveAsync();
        }
        finally
        {
            Busy = false;
        }
    }

    private async Task SaveAsync()
    {
        // An empty Kurzname falls back to one derived from the title.
        string? name = AgentRules.SkillName(
            Name.Trim().Length == 0 ? Title : Name);
        var text = new SkillText(
            name, AgentRules.OneLine(Title), AgentRules.OneLine(Description), Body,
            // An update says which version it edits; a new skill states nothing.
            BaseSha256: skill is null ? null : loadedSha256);
        // At most two passes on a conflict. The retry carries no token, so a second conflict no
        // longer matches the first catch and ends in the general one.
        while (true)
        {
            try
            {
                await ctx.Api.SaveSkillAsync(skill?.Id, text);
                close();
                break;
            }
            catch (CoreException e) when (e.Code == "conflict" && text.BaseSha256 is not null)
            {
                // Overwriting someone elses newer version is the request just gated: the token
                // stands for what was open, the click for what this member deliberately wants.
                if (!await ctx.Dialogs.ConfirmAsync(
                    new Confirmation("Skill überschreiben?",
                        "Der Skill wurde auf einem anderen PC geändert, seit du ihn hier geöffnet " +
                        "hast. Sicherst du jetzt, ersetzt deine Fassung diese Änderung.",
                        "Überschreiben", Destructive: true)))
                {
                    Error = "Nicht gesichert. Willst du die Fassung vom anderen PC sehen, " +
                        "schließ den Editor und öffne den Skill neu; deine Änderung hier ist dann weg. " +
                        "Sonst sichere noch einmal und überschreib sie.";
                    return;
                }
                // Without a token the save no longer checks the version: the retry overwrites
                // whatever is stored.
                text = text with { BaseSha256 = null };
            }
            catch (CoreException ex) when (ex.Code == "invalid")
            {
                Error = "Das ließ sich nicht sichern. Vielleicht gibt es den Kurznamen schon, " +
                    "oder etwas ist zu lang: der Titel darf 80 Zeichen haben, die Beschreibung 1.024 Zeichen, " +
                    "die Anleitung 32 KB.";
                // The editor stays open with the member's text, so they can shorten it or rename
                // it.
                break;
            }
            catch (CoreException ex)
            {
                Error = AgentTexts.Error(ex);
                break;
            }
        }
    }

    private async Task ProposeAsync()
    {
        // A second personal_data answer falls through to the general catch and ends as an Error.
        var confirmed = false; // Asked at most once: the second ask only adds the flag.
        while (true)
        {
            try
            {
                await ctx.Api.ProposeSkillAsync(skill!.Id, new SkillProposal(
                    AgentRules.OneLine(Title), AgentRules.OneLine(Description), Body,
                    AgentRules.OneLine(Reason), confirmed));
                page.Notice = AgentTexts.Proposed(skill.Author);
                close();
                return;
            }
            catch (CoreException e) when (e.Code == "personal_data" && !confirmed)
            {
                if (!await ctx.Dialogs.ConfirmAsync(new Confirmation(
                    "Trotzdem vorschlagen?",
                    "Im Text steht etwas, das wie eine Versichertennummer oder IBAN aussieht. " +
                    "Skills sind Anleitungen und enthalten keine Daten über Patienten, Kunden oder andere Personen.",
                    "Trotzdem vorschlagen", Destructive: true)))
                    return;
                confirmed = true;
            }
            catch (CoreException e) when (e.Code == "conflict")
            {
                break; // The newer version is loaded below; proposing on the old one makes no sense.
            }
            catch (CoreException ex)
            {
                Error = AgentTexts.Error(ex);
                return;
            }
        }
        // Only reached after a conflict break.
        await ReloadAfterConflictAsync();
    }

    /// 409: show the current version.
    /// Submitting again without touching the fields is a no-op, not a second proposal.
    private async Task ReloadAfterConflictAsync()
    {
        // Disables Submit while loading. Loading is replaced so that awaiters see this load.
        Loaded = false;
        await (Loading = LoadAsync());
        // On success, loaded equals the fields, so an unedited proposal cannot be submitted again.
        ReloadPending = !Loaded; // Not loaded: the next submit tries the reload again.
        if (Loaded)
            Error = "Der Skill hat sich im Team inzwischen geändert. Hier steht jetzt die neue " +
                "Fassung; deine Änderung ist nicht mehr drin. Trag sie neu ein und schlag sie dann vor.";
    }

    [RelayCommand(CanExecute = nameof(Idle))]
    private async Task Delete()
    {
        // The action menu only opens on an own skill; this keeps the rule next to the deed.
        if (Busy || !IsOwnSkill || !await page.ConfirmDeleteSkill(skill!)) return;
        // The editor closes before the delete runs; the outcome is shown by the page, not here.
        close();
        await page.DeleteSkillNowAsync(skill!);
    }

    [RelayCommand(CanExecute = nameof(Idle))]
    private Task Export() => Busy || !IsOwnSkill ? Task.CompletedTask : page.ExportAsync(skill!);

    /// <summary>
    /// Shares only when the screen matches the saved version, since the page shares the stored
    /// skill.
    /// </summary>
    [RelayCommand(CanExecute = nameof(Idle))]
    private Task Share() => !CanShareSkill || !ShareEnabled ? Task.CompletedTask : page.ShareAsync(skill!);

    partial void OnTitleChanged(string value)
    {
        // An existing skill never takes its name from the title, even before nameTouched is set.
        if (nameTouched || skill is not null)
            return; // The wire wins, and an existing skill's name is not rewritten by a title edit.
        namingFromTitle = true;
        Name = AgentRules.SkillName(value);
        namingFromTitle = false;
    }

    partial void OnNameChanged(string value)
    {
        if (!namingFromTitle)
            nameTouched = true; // The member's own word from now on.
    }

    public void Dispose()
    {
    }
}
