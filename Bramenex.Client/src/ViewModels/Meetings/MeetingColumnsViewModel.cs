using System.Linq;
using Bramenex.Client.Meetings;
using Bramenex.Client.Platform;
using Bramenex.Client.Wire;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>
/// The parts of a meeting that the pages showing a meeting have in common: the
/// recognised text, the switch between the heard text and the cleaned version of it,
/// the speakers, and saving the document.
/// </summary>
public abstract partial class MeetingColumnsViewModel : StepViewModel
{
    /// <summary>
    /// Holds the subscription to the shared state; Dispose releases it so this view model stops
    /// reacting once the page is gone.
    /// </summary>
    protected readonly Watches Watches = new();

    protected MeetingColumnsViewModel(MeetingContext ctx, Meeting m) : base(ctx, m.Id)
    {
        Meeting = m;
        Segments = SegmentsOf(m);

        // Only a change of the meeting settings matters here, because the export folder is read
        // from them.
        Watches.On(ctx.State, p => { if (p == nameof(ctx.State.MeetingSettings)) OnExportChanged(); });
    }

    public override void Dispose() => Watches.Dispose();

    // ── the meeting ──────────────────────────────────────────────

    public Meeting Meeting { get; private set; }

    public string TranscriptHeading => Texts.Review_Transcript;
    public bool NothingRecognised => Segments.Count == 0;
    public string NothingRecognisedText => Texts.Review_NothingRecognised;
    public string SaveAsText => Texts.Review_SaveAs;

    [ObservableProperty]
    public partial IReadOnlyList<SegmentViewModel> Segments { get; private set; }

    /// <summary>The switch appears once there is, for at least one stretch, a cleaned
    /// version of what was said. Otherwise 'heard' and 'cleaned' would be the same
    /// thing twice, and the toggle would say nothing.</summary>
    public bool ShowSwitch => Meeting.Transcript.Any(s => s.Original != "");

    public string CleanedText => Texts.Review_ShowCleaned;
    public string HeardText => Texts.Review_ShowHeard;
    public string TextShownLabel => Texts.Review_TextShown;

    /// <summary>True: what the recogniser heard. False: the cleaned version of it.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsCleaned))] public partial bool IsHeard { get; set; }

    public bool IsCleaned { get => !IsHeard; set => IsHeard = !value; }

    /// <summary>While the meeting is not yet done.</summary>
    private bool Reviewing => Meeting.Status != MeetingStatus.Done;

    /// <summary>The name the written document is given: the name it was saved under, when
    /// it has been saved; otherwise the template's.</summary>
    public string DocumentTitle =>
        Meeting.Output.Length > 0 ? Path.GetFileNameWithoutExtension(Meeting.Output)
        : Meeting.TemplateName.Length > 0 ? Meeting.TemplateName
        : Texts.Done_Document;

    public string? LeftOutText => MeetingTexts.LeftOut(
        Meeting.Fields.Count(f => f.Value.Length == 0),
        Meeting.Fields.Count
    ) is { } left ? $"{left}{(Reviewing ? " " + Texts.Review_AddByChat : "")}" : null;

    public bool ShowSpeakerHint => Reviewing && Segments.Count > 0 && MeetingRules.DistinguishesSpeakers(Meeting);
    public string SpeakerHintText => Texts.Review_SpeakerHint;

    /// <summary>
    /// Where to send a mark to become a word the recogniser knows.
    /// </summary>
    public Action<string>? GlossaryRequested { get; set; }

    public string? CopyText => Texts.Common_Copy;

    public string GlossaryAddText => Texts.Meeting_GlossaryAdd;

    [RelayCommand] private void AddToGlossary(string? marked)
    {
        var word = (marked ?? "").Trim();
        // A mark that spans lines or fails the glossary rules is still passed on, as an empty
        // string, so the handler runs either way.
        var ok = !word.Contains('\n') && !word.Contains('\r') && MeetingRules.GlossaryTextsAcceptable("", word);
        GlossaryRequested?.Invoke(ok ? word : "");
    }
    [RelayCommand] private async Task RenameSpeaker(string? id)
    {
        var name = Meeting.Speakers.FirstOrDefault(s => s.Id == id)?.Name ?? "";
        var typed = await Ctx.Dialogs.PromptAsync(Texts.Review_RenameTitle, Texts.Review_RenameLabel, name, Texts.Review_RenameConfirm);
        // Nothing is renamed when the prompt returns nothing or the trimmed text equals the
        // current name, so surrounding spaces alone never count as a rename.
        if (typed is { } t && t.Trim() != name) await Model.RenameAsync(Id, id!, t.Trim());
    }

    /// <summary>Everyone is the same person. Asks first, then keeps the speaker who
    /// spoke first.</summary>
    [RelayCommand] private async Task JoinAll()
    {
        var all = MeetingRules.SpeakersByTime(Meeting);
        // The dialog is only shown with at least two speakers; the short-circuit also keeps the
        // all[0] below from being reached on an empty list.
        var confirmed = all.Count > 1
            && await Ctx.Dialogs.ConfirmAsync(new(Texts.Review_JoinAllTitle, Texts.Review_JoinAllMessage, Texts.Review_JoinAllConfirm));
        if (confirmed)
            await Model.MergeSpeakersAsync(Id, [.. all.Skip(1).Select(e => e.Item1.Id)], all[0].Item1.Id);
    }

    /// <summary>The mark belongs here, not on each screen: the transcript sits
    /// to the right of a wide window but above a narrow one, and a selection made in
    /// one layout still has to be shown in the others.</summary>
    [ObservableProperty] public partial string? Selected { get; set; }
    [ObservableProperty] public partial int? ScrollTo { get; private set; }

    /// <summary>Which card the surface should bring into view, for a selection made
    /// elsewhere.</summary>
    public string? ScrollToCard { get; private set; }

    /// <summary>
    /// ScrollToCard is announced even when the selection is unchanged, so choosing the same item
    /// again still brings its card into view.
    /// </summary>
    public void SelectFromElsewhere(string? selection)
    {
        Selected = selection;
        ScrollToCard = selection;
        OnPropertyChanged(nameof(ScrollToCard));
    }

    /// <summary>Whether the transcript is shown; it starts shown.</summary>
    [ObservableProperty] public partial bool TranscriptShown { get; set; } = true;

    void Mark()
    {
        var marks = MeetingRules.Segments(Meeting, MeetingRules.EvidenceFor(Meeting, Selected));
        foreach (var s in Segments) s.IsMarked = marks.Contains(s.N);
        // The view scrolls to the earliest marked segment: marks {7, 3, 12} give 3, and no marks
        // give null.
        ScrollTo = marks.Count == 0 ? null : marks.Min();
        OnSelectionChanged();
    }

    /// <summary>Called each time the marks in the transcript have been set again.</summary>
    protected virtual void OnSelectionChanged()
    {
    }

    /// <summary>Clicking a linked item marks its evidence in the transcript.</summary>
    [RelayCommand] void Select(string? id) => Selected = id;

    /// <summary>
    /// Mark runs on every update, after any rebuild, because rebuilt segments start unmarked and
    /// the evidence can change without the transcript changing.
    /// </summary>
    public override void Update(Bramenex.Client.Wire.Meeting m)
    {
        var was = Meeting;
        Meeting = m;

        // A rename, a merge or the status change: the transcript and the
        // speaker list do not otherwise reach the columns — they are their own objects.
        if (!was.Transcript.SequenceEqual(m.Transcript) || !was.Speakers.SequenceEqual(m.Speakers) || was.Status != m.Status)
        {
            Segments = SegmentsOf(m);
            OnPropertyChanged(nameof(ShowSwitch));
        }
        Mark();

        OnPropertyChanged(nameof(ShowSpeakerHint));
        OnPropertyChanged(nameof(DocumentTitle));
        OnPropertyChanged(nameof(LeftOutText));
        OnPropertyChanged(nameof(NothingRecognised));
        OnExportChanged();
    }

    List<SegmentViewModel> SegmentsOf(Meeting m)
    {
        // Speaker labels only where the meeting tells speakers apart.
        var names = MeetingRules.DistinguishesSpeakers(m)
            ? m.Speakers.ToDictionary(s => s.Id, s => new SpeakerLabelViewModel(this, s.Id, MeetingRules.SpeakerName(m, s.Id), m.Status != MeetingStatus.Done))
            : new Dictionary<string, SpeakerLabelViewModel>();

        // New segments take the current heard/cleaned choice; OnIsHeardChanged only reaches
        // segments that already exist.
        return m.Transcript.Select(s => new SegmentViewModel(s, names.GetValueOrDefault(s.Speaker), IsHeard)).ToList();
    }

    /// <summary>The other speakers, in order of time, that <paramref name="id"/> can be
    /// merged into.</summary>
    internal List<MergeTarget> MergeTargetsOf(string id) =>
        [..MeetingRules.SpeakersByTime(Meeting)
            .Select(e => e.Item1)
            .Where(o => o.Id != id)
            .Select(o => new MergeTarget(MeetingRules.SpeakerName(Meeting, o.Id), new AsyncRelayCommand(
                () => Model.MergeSpeakersAsync(Id, [id], o.Id))))];

    // ── saving ──────────────────────────────────────────────────

    string Folder => Ctx.State.MeetingSettings.Folder;

    public string ExportText => Meeting.Status == MeetingStatus.Done ? Texts.Review_ExportAgain : Texts.Review_Export;
    public string NoFolderText => Texts.MeetingError_NoDocumentsFolder;

    // Whether the meeting can be exported at all; pages may narrow this down.
    protected virtual bool Ready => true;
    public bool HasFolder => Folder.Length > 0;

    /// <summary>Export and save-as are the same asynchronous step — and must not start
    /// again while it is still running, which disabling the button does not prevent
    /// when it is pressed twice in quick succession.</summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ExportCommand), nameof(SaveAsCommand))]
    public partial bool Exporting { get; private set; }

    /// <summary>
    /// Export needs the settings folder; save-as does not, because the user picks the path.
    /// </summary>
    bool CanExport => Ready && HasFolder && !Exporting;
    bool CanSaveAs => Ready && !Exporting;

    [RelayCommand(CanExecute = nameof(CanExport))] Task Export() => Run(() => Model.ExportAsync(Id));

    /// <summary>Write this meeting out again under a name chosen now.</summary>
    [RelayCommand(CanExecute = nameof(CanSaveAs))]
    Task SaveAs() => Run(async () =>
    {
        // When the picker returns no path, nothing is written, but Exporting is still set and
        // cleared.
        if (await Ctx.Picker.SaveDocxAsync(Texts.Review_SaveAsTitle, MeetingActions.SuggestedName(Meeting.Title)) is { } path)
            await Model.ExportAsync(Id, path);
    });

    async Task Run(Func<Task> export)
    {
        Exporting = true;
        // The finally clears Exporting even when the export throws, so the buttons never stay
        // disabled.
        try { await export(); } finally { Exporting = false; }
    }

    protected void OnExportChanged()
    {
        OnPropertyChanged(nameof(HasFolder));
        OnPropertyChanged(nameof(ExportText));
        OnExportStateChanged();
        // Ready and the folder raise no change notices of their own, so both commands are asked
        // again here.
        ExportCommand.NotifyCanExecuteChanged();
        SaveAsCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Called whenever what exporting depends on may have changed.</summary>
    protected virtual void OnExportStateChanged()
    {
    }

    partial void OnIsHeardChanged(bool value)
    {
        // Only existing segments are switched; segments built later read IsHeard in SegmentsOf.
        foreach (var s in Segments) s.Show(value);
    }

    partial void OnSelectedChanged(string? value) => Mark();
}
