/*
 * Backs the meetings settings page. It reads its values from ctx.State.MeetingSettings and related
 * state, and writes changes through ctx.Model calls; each call returns a string that is stored as
 * the section's error, and a non-null value is treated as a failure. The constructor builds the
 * speech and microphone child view models, fills templates and retention choices, syncs the
 * toggles, then subscribes to named state and model changes to refresh derived properties.
 * Retention, Distinguish and Live each pair a guarded Set helper, for syncing from state, with a
 * Change method that saves user edits and restores the toggle from settings on failure. Dispose
 * ends the subscriptions and disposes both child view models.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Meetings;
using Bramenex.Client.Platform;
using static Bramenex.Client.Meetings.MeetingTexts;

namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>Einstellungen → Besprechungen: Änderungsverfolgung, alle Felder am Modell.</summary>
public sealed partial class MeetingsSettingsViewModel : ObservableObject, IDisposable
{
    private readonly MeetingContext ctx;
    /// <summary>
    /// Each flag is true only while its Set helper writes the property, so the matching On…Changed
    /// hook can tell a sync from state apart from a user edit and does not save the value back.
    /// </summary>
    private bool settingRetention, settingDistinguish, settingLive;
    /// <summary>
    /// Holds the subscriptions made in the constructor; Dispose releases them together.
    /// </summary>
    private readonly Watches watches = new();

    /// <summary>Die laufende Änderung der Aufnahme-Frist (Umschalter ohne Dialog).</summary>
    public Task RetentionChanging { get; private set; } = Task.CompletedTask;

    /// <summary>Die laufende Änderung der Sprecher-Anzeige (Umschalter ohne Dialog).</summary>
    public Task DistinguishChanging { get; private set; } = Task.CompletedTask;

    /// <summary>Die laufende Änderung der Live-Anzeige (Umschalter ohne Dialog).</summary>
    public Task LiveChanging { get; private set; } = Task.CompletedTask;

    public MeetingsSettingsViewModel(MeetingContext ctx)
    {
        this.ctx = ctx;
        Speech = new SpeechSetupViewModel(ctx, intro: false);
        Microphone = new MicrophonePickerViewModel(ctx) { ShowLabel = false };
        // Vorlagen
        Templates = TemplatesNow();
        // Aufnahme
        Retentions = [
            new Choice("0", Texts.SettingsMeetings_KeepForever),
            new Choice("7", Texts.SettingsMeetings_Keep7),
            new Choice("30", Texts.SettingsMeetings_Keep30)];
        // Retentions must be filled before this line, because RetentionNow searches it. The direct
        // assignment fires OnRetentionChanged, but ChangeRetention returns at once because the
        // choice's value equals the stored days.
        Retention = RetentionNow();
        // Sprecher und vor Ort
        SetDistinguish(!Settings.OneSpeaker);
        SetLive(Settings.LivePreview);

        // The callback receives a changed property name as a string; each branch re-raises only
        // the derived properties that depend on that part of the state.
        watches.On(ctx.State, p =>
        {
            if (p == "MeetingTemplates")
            {
                Templates = TemplatesNow();
            }
            else if (p == "MeetingSettings")
            {
                OnPropertyChanged(nameof(FolderText));
                OnPropertyChanged(nameof(HasFolder));
                OnPropertyChanged(nameof(InOneDrive));
                OnPropertyChanged(nameof(RetentionFooter));
                // The toggles are resynced through the guarded helpers, so a settings change from
                // elsewhere updates the switches without saving again.
                SetDistinguish(!Settings.OneSpeaker);
                OnPropertyChanged(nameof(SpeakersFooter));
                SetLive(Settings.LivePreview);
                // SetRetention is used here so that a change arriving from state does not open the
                // shorter-retention confirmation.
                SetRetention(RetentionNow());
            }
            else if (p == "Speech")
            {
                OnPropertyChanged(nameof(SpeechFooter));
            }
            else if (p == "Skills")
            {
                OnPropertyChanged(nameof(GlossaryText));
            }
        });
        watches.On(ctx.Model, p =>
        {
            if (p == nameof(MeetingsModel.RecordingMeeting))
            {
                // The microphone picker is locked whenever the model reports a meeting being
                // recorded.
                OnPropertyChanged(nameof(MicrophoneEnabled));
            }
        });
    }

    /// <summary>Der Sprach- und der Mikrofon-Block leben und sterben mit der Einstellungsseite.</summary>
    public void Dispose()
    {
        watches.Dispose();
        Speech.Dispose();
        Microphone.Dispose();
    }

    private Wire.MeetingSettings Settings => ctx.State.MeetingSettings;

    // MARK: Sprache
    public string SpeechHeading => Texts.SettingsMeetings_Speech;

    public SpeechSetupViewModel Speech { get; }

    /// <summary>
    /// Combines the formatted model size with the models folder under the app data directory.
    /// </summary>
    public string SpeechFooter => Format(Texts.SettingsMeetings_SpeechFooter,
        Bytes(ctx.State.Speech.Size), Path.Combine(ctx.DataDir, "asr-models"));

    public string GlossaryHeading => Texts.SettingsMeetings_Glossary;

    /// <summary>Das Glossar ist kein Block der App — eine beliebige Skill namens „glossar“; hat man keine, sagt die Seite das.</summary>
    public string GlossaryText
    {
        get
        {
            // OrderBy sorts false before true, so a team skill named "glossar" is preferred; an
            // own skill is shown only when no team one exists.
            var glossary = ctx.State.Skills
                .Where(k => k.Name == "glossar")
                .OrderBy(k => Client.Agents.AgentRules.IsOwn(k))
                .FirstOrDefault();
            return glossary is not null
                ? $"{glossary.Title} ({(Client.Agents.AgentRules.IsOwn(glossary) ? Texts.SettingsMeetings_GlossaryOwn : Texts.SettingsMeetings_GlossaryTeam)})"
                : Texts.SettingsMeetings_NoGlossary;
        }
    }

    public string GlossaryFooter => Texts.SettingsMeetings_GlossaryFooter;

    // MARK: Vorlagen
    public string TemplatesHeading => Texts.SettingsMeetings_Templates;

    public string NoTemplatesText => Texts.SettingsMeetings_NoTemplates;

    public string AddText => Texts.SettingsMeetings_Add;

    public string TemplatesFooter => Texts.SettingsMeetings_TemplatesFooter;

    public string RenameText => Texts.SettingsMeetings_Rename;

    public string DeleteText => Texts.Meetings_Delete;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(NoTemplates))]
    public partial IReadOnlyList<TemplateRow> Templates { get; private set; }

    public bool NoTemplates => Templates.Count == 0;

    [ObservableProperty] public partial string? TemplateError { get; private set; }

    /// <summary>
    /// Builds a fresh row list from state; assigning it to Templates also notifies NoTemplates.
    /// </summary>
    private List<TemplateRow> TemplatesNow() => [.. ctx.State.MeetingTemplates.Select(t => new TemplateRow(t))];

    [RelayCommand]
    private async Task AddTemplate()
    {
        var path = await ctx.Picker.OpenDocxAsync(Texts.NewMeeting_ChooseTemplate);
        // A null path means the picker was cancelled, and TemplateError keeps its previous value.
        if (path is not null)
        {
            TemplateError = await ctx.Model.AddTemplateAsync(path);
        }
    }

    [RelayCommand]
    private async Task Rename(TemplateRow row)
    {
        // A cancelled prompt gives null, and whitespace trims to empty; both are skipped, as is an
        // unchanged name, so no update call is made.
        var name = (await ctx.Dialogs.PromptAsync(Texts.SettingsMeetings_RenameTitle, Texts.Review_Name,
            row.Name, Texts.SettingsMeetings_RenameButton))?.Trim();
        if (name is { Length: > 0 } && name != row.Name)
        {
            TemplateError = await ctx.Model.UpdateTemplateAsync(row.Template.Id, name);
        }
    }

    [RelayCommand]
    private async Task ToggleDefault(TemplateRow row)
    {
        // The new default flag is the opposite of what the row currently shows.
        TemplateError = await ctx.Model.UpdateTemplateAsync(row.Template.Id, isDefault: !row.IsDefault);
    }

    [RelayCommand]
    private async Task DeleteTemplate(TemplateRow row)
    {
        // The template is deleted only after the destructive confirmation is accepted.
        if (await ctx.Dialogs.ConfirmAsync(new Confirmation(
            Texts.SettingsMeetings_DeleteTitle, Texts.SettingsMeetings_DeleteMessage, Texts.Common_Delete, Destructive: true)))
        {
            TemplateError = await ctx.Model.DeleteTemplateAsync(row.Template.Id);
        }
    }

    // MARK: Ablage
    public string StorageHeading => Texts.SettingsMeetings_Storage;

    public string FolderLabel => Texts.SettingsMeetings_Folder;

    /// <summary>
    /// An empty folder string shows the no-folder text instead.
    /// </summary>
    public string FolderText => Settings.Folder is { Length: > 0 } f ? f : Texts.SettingsMeetings_NoFolder;

    public bool HasFolder => Settings.Folder.Length > 0;

    public string ChangeText => Texts.SettingsMeetings_Change;

    public string ShowText => Texts.SettingsMeetings_Show;

    public string ResetText => Texts.SettingsMeetings_Reset;

    public string StorageFooter => Texts.SettingsMeetings_StorageFooter;

    public string OneDriveText => Texts.SettingsMeetings_OneDrive;

    [ObservableProperty] public partial string? FolderError { get; private set; }

    /// <summary>Liegt der Ordner unter einer OneDrive-Wurzel aus der Umgebung, zeigt die Seite eine Warnung.</summary>
    public bool InOneDrive => HasFolder
        && new[] { "OneDrive", "OneDriveCommercial", "OneDriveConsumer" }
            .Select(ctx.Environment).Any(root => root is { Length: > 0 } && IsInside(Settings.Folder, root!));

    /// <summary>Liegt ein Pfad innerhalb eines anderen — gleich beginnende Ordnernamen werden nicht verwechselt.</summary>
    internal static bool IsInside(string path, string root)
    {
        // Trailing separators are trimmed so that "C:\OneDrive\" equals "C:\OneDrive". With root
        // "C:\OneDrive", the path "C:\OneDriveBackup" starts with the root but has 'B' at index
        // r.Length, so it is false; "C:\OneDrive\Notes" has '\' there, so it is true. The
        // comparison ignores case.
        var p = path.TrimEnd('\\', '/');
        var r = root.TrimEnd('\\', '/');
        return p.Equals(r, StringComparison.OrdinalIgnoreCase)
            || (p.Length > r.Length && p.StartsWith(r, StringComparison.OrdinalIgnoreCase) && p[r.Length] is '/' or '\\');
    }

    [RelayCommand]
    private async Task ChangeFolder()
    {
        // The picker starts in the current folder when one is set.
        var path = await ctx.Picker.PickFolderAsync(Texts.SettingsMeetings_ChooseFolder, HasFolder ? Settings.Folder : null);
        if (path is not null)
        {
            FolderError = await ctx.Model.SetSettingsAsync(folder: path);
        }
    }

    [RelayCommand]
    private void ShowFolder()
    {
        // When the folder no longer exists, an error text is shown instead of opening Explorer; a
        // successful open clears any earlier error.
        if (ctx.FolderExists(Settings.Folder))
        {
            FolderError = null;
            ctx.Shell.ShowInExplorer(Settings.Folder);
        }
        else
        {
            FolderError = Texts.SettingsMeetings_FolderMissing;
        }
    }

    [RelayCommand]
    private async Task ResetFolder()
    {
        // An empty folder string resets the storage location.
        FolderError = await ctx.Model.SetSettingsAsync(folder: "");
    }

    // MARK: Aufnahme
    public string RecordingsHeading => Texts.SettingsMeetings_Recordings;

    public string KeepLabel => Texts.SettingsMeetings_Keep;

    public IReadOnlyList<Choice> Retentions { get; }

    [ObservableProperty] public partial Choice Retention { get; set; }

    [ObservableProperty] public partial string? RetentionError { get; private set; }

    /// <summary>
    /// A value of 0 means recordings are kept forever; any other number is inserted into the days
    /// text.
    /// </summary>
    public string RetentionFooter => Settings.AudioRetentionDays is 0 ? Texts.SettingsMeetings_KeepFooterForever : Format(Texts.SettingsMeetings_KeepFooterDays, Settings.AudioRetentionDays);

    /// <summary>
    /// When the stored days are not 0, 7 or 30, for example 14, a matching Choice("14", "14 Tage")
    /// is created so the picker still shows the real value.
    /// </summary>
    private Choice RetentionNow() =>
        Retentions.FirstOrDefault(r => r.Value == Settings.AudioRetentionDays.ToString(CultureInfo.InvariantCulture))
        ?? new Choice(Settings.AudioRetentionDays.ToString(CultureInfo.InvariantCulture), $"{Settings.AudioRetentionDays} Tage");

    private void SetRetention(Choice c)
    {
        // The flag is cleared in finally so that an exception thrown during the assignment cannot
        // leave later user edits ignored.
        settingRetention = true;
        try
        {
            Retention = c;
        }
        finally
        {
            settingRetention = false;
        }
    }

    private async Task ChangeRetention(int days)
    {
        var old = Settings.AudioRetentionDays;
        if (days == old)
        {
            return;
        }
        // Confirmation is needed when recordings would be deleted sooner. Going from 0 to 7 or
        // from 30 to 7 asks first; going from 7 to 30 or from 7 to 0 does not.
        if (days != 0 && (old == 0 || days < old))
        {
            var shorter = await ctx.Dialogs.ConfirmAsync(new Confirmation(Texts.SettingsMeetings_ShorterTitle, Texts.SettingsMeetings_ShorterMessage,
                Texts.Common_Delete, Destructive: true));
            if (!shorter)
            {
                // When the user declines, the picker is put back to the stored value through the
                // guarded helper, so no second save starts.
                SetRetention(RetentionNow());
                return;
            }
        }
        // On failure the picker reverts to whatever the settings still hold.
        RetentionError = await ctx.Model.SetSettingsAsync(audioRetentionDays: days);
        if (RetentionError is not null)
        {
            SetRetention(RetentionNow());
        }
    }

    // MARK: Sprecher
    public string SpeakersHeading => Texts.SettingsMeetings_Speakers;

    public string DistinguishText => Texts.SettingsMeetings_Distinguish;

    [ObservableProperty] public partial bool Distinguish { get; set; }

    [ObservableProperty] public partial string? SpeakersError { get; private set; }

    public string SpeakersFooter => Settings.OneSpeaker ? Texts.SettingsMeetings_SpeakersFooterOff : Texts.SettingsMeetings_SpeakersFooterOn;

    private void SetDistinguish(bool on)
    {
        settingDistinguish = true;
        try
        {
            Distinguish = on;
        }
        finally
        {
            settingDistinguish = false;
        }
    }

    private async Task ChangeDistinguish(bool on)
    {
        // The switch value is inverted before saving, because the settings store OneSpeaker.
        SpeakersError = await ctx.Model.SetSettingsAsync(oneSpeaker: !on);
        if (SpeakersError is not null)
        {
            SetDistinguish(!Settings.OneSpeaker);
        }
    }

    // MARK: Vor Ort
    public string LiveHeading => Texts.SettingsMeetings_Live;

    public string LiveText => Texts.SettingsMeetings_LivePreview;

    public string LiveFooter => Texts.SettingsMeetings_LivePreviewFooter;

    [ObservableProperty] public partial bool Live { get; set; }

    [ObservableProperty] public partial string? LiveError { get; private set; }

    private void SetLive(bool on)
    {
        settingLive = true;
        try
        {
            Live = on;
        }
        finally
        {
            settingLive = false;
        }
    }

    private async Task ChangeLive(bool on)
    {
        // If the save fails, the switch is restored from the stored setting, which still holds the
        // old value.
        LiveError = await ctx.Model.SetSettingsAsync(livePreview: on);
        if (LiveError is not null)
        {
            SetLive(Settings.LivePreview);
        }
    }

    // MARK: Aufnahmegerät
    public string MicrophoneHeading => Texts.SettingsMeetings_Microphone;

    public string MicrophoneFooter => Texts.SettingsMeetings_MicrophoneFooter;

    public MicrophonePickerViewModel Microphone { get; }

    /// <summary>
    /// The microphone can be changed only while no meeting is being recorded.
    /// </summary>
    public bool MicrophoneEnabled => ctx.Model.RecordingMeeting is null;

    partial void OnRetentionChanged(Choice value)
    {
        if (!settingRetention)
        {
            // The running save is exposed so that callers can await it; the value is parsed with
            // the invariant culture, matching the way the choices were built.
            RetentionChanging = ChangeRetention(int.Parse(value.Value, CultureInfo.InvariantCulture));
        }
    }

    partial void OnDistinguishChanged(bool value)
    {
        if (!settingDistinguish)
        {
            // User edits start a save, and its task is exposed; syncs done through SetDistinguish
            // are skipped here.
            DistinguishChanging = ChangeDistinguish(value);
        }
    }

    partial void OnLiveChanged(bool value)
    {
        if (!settingLive)
        {
            // The same guard applies to the live preview switch: only user edits reach ChangeLive.
            LiveChanging = ChangeLive(value);
        }
    }
}
