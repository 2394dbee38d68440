/*
 * Shows the shared speech-model state and starts its download or deletion through the meeting
 * context. Every status flag and text reads ctx.State.Speech on each access and stores nothing of
 * its own. The watch on the app state therefore only needs to announce changes for bindings to
 * re-read. Each command stores the string its model call returns in ActionError, and Dispose ends
 * the watch.
 */
using Bramenex.Client.Audio;
using Bramenex.Client.State;
using Bramenex.Client.Meetings;
using Bramenex.Client.Navigation;
using Bramenex.Client.Platform;
using Bramenex.Client.Wire;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>
/// The speech model's setup panel: download, progress, removal and errors.
/// The intro note above the set-up button shows only when asked for.
/// </summary>
public sealed partial class SpeechSetupViewModel : ObservableObject, IDisposable
{
    private readonly MeetingContext ctx;
    private readonly Watches watches = new();

    public SpeechSetupViewModel(MeetingContext ctx, bool intro = true) {
        this.ctx = ctx;
        ShowIntro = intro;
        // An empty property name tells bindings that every property changed, so all flags and
        // texts refresh together. Only a change to Speech triggers this.
        watches.On(ctx.State, p => { if (p == nameof(AppState.Speech)) OnPropertyChanged(string.Empty); });
    }

    public void Dispose() => watches.Dispose();

    Speech Speech => ctx.State.Speech;

    /// <summary>
    /// Each flag compares the same single Status, so at most one of them is true at a time.
    /// </summary>
    public bool IsMissing => Speech.Status == SpeechStatus.Missing;
    public bool IsDownloading => Speech.Status == SpeechStatus.Downloading;
    public bool IsReady => Speech.Status == SpeechStatus.Ready;
    public bool IsFailed => Speech.Status == SpeechStatus.Failed;
    public bool IsUnavailable => Speech.Status == SpeechStatus.Unavailable;

    public bool IsUnknown => Speech.Status == SpeechStatus.Unknown;

    public bool ShowIntro { get; }

    /// <summary>The note on top of the button, shown only when asked for.</summary>
    public bool ShowIntroText => ShowIntro && IsMissing;

    public string IntroText => MeetingTexts.Format(Texts.Speech_Intro, MeetingTexts.Bytes(Speech.Size));

    public string SetUpText => Texts.Speech_SetUp;

    public string DownloadingText => Texts.Speech_Downloading;

    /// <summary>Download progress from 0 to 1.</summary>
    public double Progress => Speech.Progress;

    /// <summary>
    /// Both the percent and the byte total come from the same Speech snapshot.
    /// </summary>
    public string ProgressText => MeetingTexts.Format(
        Texts.Speech_Progress,
        MeetingTexts.Percent(Speech.Progress),
        MeetingTexts.Bytes(Speech.Size));

    public string CancelText => Texts.Common_Cancel;

    public string ReadyText => Texts.Speech_Ready;

    public string RemoveText => Texts.Speech_Remove;

    public string ErrorText => MeetingTexts.SpeechError(Speech.Error);

    public string RetryText => Texts.Failed_Retry;

    public string UnavailableText => Texts.Speech_Unavailable;

    public string UnknownText => Texts.Meeting_UnknownStatus;

    /// <summary>The error the last download or removal call returned, if any.</summary>
    [ObservableProperty]
    public partial string? ActionError { get; private set; }

    /// <summary>
    /// Each call's result overwrites ActionError, so an earlier error does not outlive a later
    /// call.
    /// </summary>
    [RelayCommand] async Task SetUp() => ActionError = await ctx.Model.DownloadSpeechAsync();

    [RelayCommand] async Task Cancel() {
        if (!await ctx.Dialogs.ConfirmAsync(new Confirmation(
            Texts.Speech_CancelTitle, Texts.Speech_CancelMessage, Texts.Common_Delete, Destructive: true)))
            return;
        // The status is checked again after the dialog, because the download may have finished or
        // failed while it was open. In that case nothing is deleted.
        if (IsDownloading) ActionError = await ctx.Model.DeleteSpeechAsync();
    }

    [RelayCommand] async Task Remove() {
        if (await ctx.Dialogs.ConfirmAsync(new Confirmation(
            Texts.Speech_RemoveTitle, Texts.Speech_RemoveMessage, Texts.Common_Delete, Destructive: true)))
            ActionError = await ctx.Model.DeleteSpeechAsync();
    }
}
