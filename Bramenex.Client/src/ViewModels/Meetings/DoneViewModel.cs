/*
 * View model for a finished meeting's screen. It builds one field view model per non-empty field
 * and one summary view model from the meeting. It reports whether the output document exists on
 * disk and opens or reveals it. It plays the recording through a player created on first use, with
 * a polling loop that moves the position while the player runs. The player is closed on dispose,
 * on release, when the audio path changes and before the audio is deleted.
 */
using Bramenex.Client.Audio;
using Bramenex.Client.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Meetings;
using Bramenex.Client.Wire;
namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>The Done screen: the fields, the document, the recording and the summary.</summary>
public sealed partial class DoneViewModel : MeetingColumnsViewModel
{
    private IAudioPlayer? player;
    private CancellationTokenSource? following;

    public DoneViewModel(MeetingContext ctx, Meeting m) : base(ctx, m)
    {
        // Fields with an empty value are dropped here, and Update applies the same filter again.
        Fields = m.Fields.Where(f => f.Value.Length > 0).Select(f => new DoneFieldViewModel(this, f)).ToList();
        Summary = new DoneSummaryViewModel(this, m);
        // RetentionText reads the settings, so a change to MeetingSettings raises it directly.
        Watches.On(ctx.State, p => { if (p == "MeetingSettings") OnPropertyChanged(nameof(RetentionText)); });
    }

    public override void Dispose()
    {
        base.Dispose();
        ClosePlayer();
    }

    /// <summary>Let the file go when the screen leaves, so it can take it away.</summary>
    public override void ReleaseFiles() => ClosePlayer();

    [ObservableProperty] public partial IReadOnlyList<DoneFieldViewModel> Fields { get; private set; }
    [ObservableProperty] public partial DoneSummaryViewModel Summary { get; private set; }

    /// <summary>Keep the fields that are still there, on every change.</summary>
    public override void Update(Meeting m)
    {
        // The old path is read before base.Update, which may change Meeting. Only a different
        // recording closes the player.
        string? path = Meeting.Audio.Path;
        base.Update(m);
        if (m.Audio.Path != path) ClosePlayer();
        Fields = m.Fields.Where(f => f.Value.Length > 0).Select(f => new DoneFieldViewModel(this, f)).ToList();
        Summary = new DoneSummaryViewModel(this, m);
        // An empty name marks every property as changed, so computed ones such as DocumentThere
        // and DeletedText are read again.
        OnPropertyChanged(string.Empty);
    }

    protected override void OnSelectionChanged()
    {
        // The null checks cover a call made before Fields and Summary are assigned.
        foreach (DoneFieldViewModel f in Fields ?? []) f.Refresh();
        Summary?.Refresh();
    }

    // --- The document ------------------------------------------------------

    public string DocumentHeading => Texts.Done_Document;
    public string DocumentPath => Meeting.Output;
    public bool HasDocumentPath => Meeting.Output.Length > 0;
    /// <summary>
    /// The file is checked on each read, so this value only reaches the view when some property
    /// change makes it read again.
    /// </summary>
    public bool DocumentThere => HasDocumentPath && Ctx.FileExists(Meeting.Output);
    public bool DocumentGone => !DocumentThere;
    public string GoneText => Texts.Done_Gone;
    public string OpenText => Texts.Done_Open;
    public string ShowText => Texts.Done_ShowInExplorer;
    public string AnotherCopyText => Texts.Done_AnotherCopy;

    [RelayCommand]
    private void OpenDocument() { if (DocumentThere) Ctx.Shell.Open(Meeting.Output); }

    [RelayCommand]
    private void ShowDocument() { if (DocumentThere) Ctx.Shell.ShowInExplorer(Meeting.Output); }

    // --- The recording ------------------------------------------------------

    public string RecordingHeading => Texts.Done_Recording;
    public bool HasAudio => Meeting.Audio.Path.Length > 0;

    public string DeletedText
    {
        get
        {
            string? day = MeetingTexts.Day(Meeting.Audio.DeletedAt, Ctx.Zone);
            // If Day gives null or an empty string, the plain deleted text is shown without a
            // date.
            return day is { Length: > 0 } ? MeetingTexts.Format(Texts.Done_DeletedOn, day) : Texts.Done_Deleted;
        }
    }

    public string RetentionText => MeetingTexts.Retention(Ctx.State.MeetingSettings.AudioRetentionDays);
    public string DeleteAudioText => Texts.Meeting_DeleteAudio;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(PlayText))]
    public partial bool Playing { get; private set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(PositionText))]
    public partial double Position { get; private set; }

    public string PlayText => Playing ? Texts.Done_Pause : Texts.Done_Play;

    public string PositionText =>
        MeetingTexts.Clock(Position) + " / " + MeetingTexts.Clock(Meeting.Audio.Seconds);

    [RelayCommand]
    private void TogglePlay()
    {
        // If opening the file fails, the new player is disposed and Playing stays false.
        if (player == null)
        {
            IAudioPlayer fresh = Ctx.Player();
            if (!fresh.Open(Meeting.Audio.Path)) { fresh.Dispose(); return; }
            player = fresh;
        }
        // The loop is cancelled before pausing. Otherwise its next tick would see the player
        // stopped and close it, and the position would reset to zero.
        if (player!.IsPlaying) { following?.Cancel(); player.Pause(); }
        else player.Play();
        Playing = player.IsPlaying;
        // The loop is started without awaiting. FollowAsync cancels any loop that is already
        // running.
        if (Playing) _ = FollowAsync();
    }

    /// <summary>Move the slider while it plays, and notice when it stops.</summary>
    private async Task FollowAsync()
    {
        following?.Cancel();
        following = new CancellationTokenSource();
        CancellationToken ct = following.Token;
        try
        {
            while (!ct.IsCancellationRequested && player is { } p)
            {
                Position = p.Position;
                // Playback reached its end by itself. Closing resets the position, and the next
                // play reopens the file from the start.
                if (!p.IsPlaying) { ClosePlayer(); return; }
                // The position is polled every 250 ms. Cancelling makes Delay throw, and the catch
                // below ends the loop quietly.
                await Task.Delay(250, ct);
            }
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>
    /// Each step tolerates nothing being open, so this can run more than once.
    /// </summary>
    private void ClosePlayer()
    {
        following?.Cancel();
        following = null;
        player?.Dispose();
        player = null;
        Playing = false;
        Position = 0;
    }

    [RelayCommand]
    private async Task DeleteAudio()
    {
        bool ok = await Ctx.Dialogs.ConfirmAsync(new Confirmation(
            Texts.Meeting_DeleteAudioTitle, Texts.Meeting_DeleteAudioDone, Texts.Common_Delete, Destructive: true));
        if (!ok) return;
        // The player is closed first so it no longer holds the file that is about to be deleted.
        ClosePlayer();
        await Model.DeleteAudioAsync(Id);
    }
}

/// <summary>The summary, opened by its button on the left.</summary>
public sealed partial class DoneSummaryViewModel : ObservableObject
{
    private readonly DoneViewModel done;

    /// <summary>
    /// The view model keeps the meeting as it was at construction. DoneViewModel builds a new one
    /// on each Update.
    /// </summary>
    public DoneSummaryViewModel(DoneViewModel done, Meeting m) { this.done = done; this.m = m; }

    private Meeting m;

    public string Heading => Texts.Review_Summary;
    public string Text => m.Summary.Text.Length > 0 ? m.Summary.Text : Texts.Review_NoSummary;
    public bool InDocument => MeetingRules.SummaryInDocument(m);
    public bool IsSelected => done.Selected == "summary";

    [RelayCommand]
    private void Select() => done.Selected = "summary";

    /// <summary>
    /// Only the selection can change for the same instance, so only IsSelected is raised.
    /// </summary>
    public void Refresh() => OnPropertyChanged(nameof(IsSelected));
}
