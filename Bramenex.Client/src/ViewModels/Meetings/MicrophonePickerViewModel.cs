using System.IO;
using Bramenex.Client.Audio;
using Bramenex.Client.Meetings;
using Bramenex.Client.Navigation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>
/// The microphone picker the meeting recorders share, so the choice, the
/// fallback when a saved mic is gone, and the device set's Changed handler live
/// in one place.
/// </summary>
public sealed partial class MicrophonePickerViewModel : ObservableObject, IDisposable
{
    readonly MeetingContext ctx;
    /// <summary>
    /// Kept in a field so Dispose removes the same delegate instance that was added; a fresh lambda
    /// would not unsubscribe.
    /// </summary>
    readonly Action changed;
    /// <summary>
    /// True while Refresh sets Options and Selected, so OnSelectedChanged neither saves nor
    /// re-enters Refresh.
    /// </summary>
    bool refreshing;

    /// <summary>False where the label sits on its own row above the picker.</summary>
    public bool ShowLabel { get; init; } = true;

    public MicrophonePickerViewModel(MeetingContext ctx) {
        this.ctx = ctx;
        // The device set's callback may come on another thread, so it hops to the UI here.
        changed = () => ctx.State.Ui.Post(Refresh);
        ctx.Devices.Changed += changed;
        Refresh();
    }

    public void Dispose() => ctx.Devices.Changed -= changed;

    public string Label => Texts.Mic_Label;

    [ObservableProperty] public partial IReadOnlyList<Choice> Options { get; private set; } = [];
    [ObservableProperty] public partial Choice? Selected { get; set; }

    /// <summary>
    /// The resolved input. Null with no usable microphone.
    /// </summary>
    [ObservableProperty] public partial string? InputId { get; private set; }

    /// <summary>The no-microphone or fallback note, when there is one to show.</summary>
    [ObservableProperty] public partial string? Hint { get; private set; }

    partial void OnSelectedChanged(Choice? value) {
        if (refreshing || value == null) return;
        // Saved before Refresh because Refresh reads the choice back from settings.
        ctx.Settings.Set("meetingMicrophone", value.Value);
        Refresh();
    }

    public void Refresh() {
        var saved = ctx.Settings.Get("meetingMicrophone");
        var inputs = ctx.Devices.Inputs();
        var defaultId = ctx.Devices.DefaultInputId();
        var (resolved, fellBack) = Microphones.Choose(saved, inputs, defaultId);

        var defaultName = inputs.FirstOrDefault(i => i.Id == defaultId)?.Name;
        var options = new List<Choice> {
            new("", defaultName == null ? Texts.Mic_Default : MeetingTexts.Format(Texts.Mic_DefaultNamed, defaultName))
        };
        options.AddRange(inputs.Select(i => new Choice(i.Id, i.Name)));
        // A saved mic that is gone stays listed under the missing label, so the picker still shows
        // the user's choice.
        if (fellBack) options.Add(new Choice(saved, Texts.Mic_Missing));

        refreshing = true;
        try {
            Options = options;
            // First needs an option whose Value equals saved; for a gone mic, the entry added
            // above supplies it.
            Selected = options.First(o => o.Value == saved);
        } finally {
            refreshing = false;
        }

        // Taken from the resolution, not from Selected: with a gone mic the recorder uses the
        // fallback while the picker shows the saved one.
        InputId = resolved?.Id;
        // No inputs outranks the fallback note, and the fallback note needs a resolved device to
        // name.
        Hint = inputs.Count == 0 ? Texts.Mic_None
             : fellBack && resolved != null ? MeetingTexts.Format(Texts.Mic_Fallback, resolved.Name)
             : null;
    }
}

public sealed record Choice(string Value, string Label)
{
    public override string ToString() => Label;
}

/// <summary>
/// Which Word template a meeting runs. OtherFile appends the picked file to
/// the list.
/// </summary>
public sealed partial class TemplatePicker : ObservableObject
{
    readonly MeetingContext ctx;
    readonly Action close;
    readonly Func<string, string> footer;
    readonly string current;
    readonly string currentName;
    Choice template = null!;

    public TemplatePicker(MeetingContext ctx, Action close, Func<string, string> footer, string current,
                          string currentName = "") {
        this.ctx = ctx;
        this.close = close;
        this.footer = footer;
        this.current = current;
        this.currentName = currentName.Length > 0 ? currentName : Texts.Meeting_TemplateGoneChoice;
        Templates = TemplatesNow();
        // The last entry is always the no-template choice, so a current that matches nothing falls
        // back to it.
        Template = Templates.FirstOrDefault(t => t.Value == current) ?? Templates[^1];
    }

    public string Label => Texts.NewMeeting_Template;
    public string OtherFileText => Texts.NewMeeting_OtherFile;
    public string NoTemplatesText => Texts.NewMeeting_NoTemplates;
    public string CreateTemplatesText => Texts.NewMeeting_CreateTemplates;

    [ObservableProperty] public partial IReadOnlyList<Choice> Templates { get; private set; }

    // Refuses a null, and the footer follows the selection.
    /// <summary>The selected template, as a <c>Choice</c>.</summary>
    public Choice Template {
        get => template;
        // Footer is re-raised only when the selection actually changed.
        set { if (value != null && SetProperty(ref template, value)) OnPropertyChanged(nameof(Footer)); }
    }

    /// <summary>True while no template has been saved yet.</summary>
    public bool NoTemplates => ctx.State.MeetingTemplates.Count == 0;

    /// <summary>What the picked template resolves to, re-resolved as the selection changes.</summary>
    public string Footer => footer(Template.Value);

    // The current template stays listed even when it is no longer saved; a picked file is appended.
    List<Choice> TemplatesNow(string? picked = null) {
        var templates = ctx.State.MeetingTemplates
            .Select(t => new Choice(t.Path, t.IsDefault ? MeetingTexts.Format(Texts.NewMeeting_DefaultTemplate, t.Name) : t.Name))
            .ToList();
        if (current.Length > 0 && templates.All(c => c.Value != current)) templates.Add(new Choice(current, currentName));
        if (picked != null && templates.All(c => c.Value != picked))
            templates.Add(new Choice(picked, Path.GetFileName(picked)));
        templates.Add(new Choice("", Texts.NewMeeting_NoTemplate));
        return templates;
    }

    [RelayCommand] async Task OtherFile() {
        var path = await ctx.Picker.OpenDocxAsync(Texts.NewMeeting_ChooseTemplate);
        if (path == null) return;
        Templates = TemplatesNow(path);
        // First cannot miss, because TemplatesNow lists path either as a saved template or as the
        // appended file.
        Template = Templates.First(t => t.Value == path);
    }

    /// <summary>Closes this overlay and opens Settings with the Meetings section shown.</summary>
    [RelayCommand] void OpenSettings() { close(); ctx.Nav.Navigate(new Route.Settings(SettingsPane.Meetings)); }
}
