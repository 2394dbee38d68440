/*
 * Step view-models for one meeting: recording, working, transcribed and failed. Each subscribes
 * through Watches to the shared Model, State or its child view-models and re-raises only the
 * properties the change affects. RecordStepViewModel also owns a microphone preview, which runs
 * only while no meeting records and no take exists. Update swaps in a newer Meeting and refreshes
 * every binding. Dispose must run to detach the handlers and end the preview.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Meetings;
using Bramenex.Client.State;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>The recording step of a meeting: tray or window, same screen.</summary>
public sealed partial class RecordStepViewModel : StepViewModel
{
  /// <summary>
  /// Every subscription of this step is collected here so Dispose can detach them all at once.
  /// </summary>
  private readonly Watches watches = new();

  /// <summary>
  /// Handle from Model.Preview, given back to Model.EndPreview.
  /// </summary>
  private int? preview;
  /// <summary>
  /// Input id the preview was last set for; an unchanged id skips restarting it.
  /// </summary>
  private string? previewed;
  /// <summary>
  /// Changing Agreed re-checks StartCommand, since CanStart reads it.
  /// </summary>
  [ObservableProperty, NotifyCanExecuteChangedFor(nameof(StartCommand))]
  public partial bool Agreed { get; set; }

  public RecordStepViewModel(MeetingContext ctx, Meeting meeting) : base(ctx, meeting.Id)
  {
    Meeting = meeting;
    Microphone = new MicrophonePickerViewModel(ctx);
    Speech = new SpeechSetupViewModel(ctx, true);

    watches.On(ctx.Model, p =>
    {
      switch (p)
      {
        case nameof(Model.RecordingMeeting):
          UpdatePreview();
          // An empty property name marks every property changed, since RecordingMeeting feeds most
          // derived values here.
          OnPropertyChanged(string.Empty);
          // The commands do not re-query CanExecute on their own, so both are told after
          // RecordingMeeting moves.
          StopCommand.NotifyCanExecuteChanged();
          StartCommand.NotifyCanExecuteChanged();
          break;

        case nameof(Model.Seconds): OnPropertyChanged(nameof(Clock)); break;
        case nameof(Model.Trace): OnPropertyChanged(nameof(Trace)); break;
        case nameof(Model.Silent): OnPropertyChanged(nameof(Silent)); break;
        case nameof(Model.Live): OnPropertyChanged(nameof(Live)); break;
        case nameof(Model.Denied): OnPropertyChanged(nameof(Denied)); break;
      }
    });
    watches.On(ctx.State, p =>
    {
      // CanProcess and ShowSetup follow NeedsSetup, so a finished setup shows the Process button.
      if (p == nameof(AppState.Speech))
      {
        OnPropertyChanged(nameof(NeedsSetup));
        OnPropertyChanged(nameof(CanProcess));
        OnPropertyChanged(nameof(ShowSetup));
      }
      if (p == nameof(AppState.MeetingSettings)) OnPropertyChanged(nameof(ConsentText));
    });
    // Switching the input moves the preview to the new microphone.
    watches.On(Microphone, p => { if (p == nameof(MicrophonePickerViewModel.InputId)) UpdatePreview(); });
    // Starts the first preview, as no change has arrived yet.
    UpdatePreview();
  }

  public override void Dispose()
  {
    // Gives any preview handle back to Model before the handlers are detached.
    if (preview is { } was) Model.EndPreview(was);
    watches.Dispose();
    Microphone.Dispose();
    Speech.Dispose();
  }

  /// <summary>The meeting changed: redo the bindings.</summary>
  public override void Update(Meeting meeting)
  {
    Meeting = meeting;
    UpdatePreview();
    OnPropertyChanged(string.Empty);
    StartCommand.NotifyCanExecuteChanged();
  }

  public Meeting Meeting { get; private set; }
  public MicrophonePickerViewModel Microphone { get; }
  public SpeechSetupViewModel Speech { get; }

  public bool RecordingHere => Model.RecordingMeeting == Id;
  public bool NotRecordingHere => !RecordingHere;
  /// <summary>
  /// True only when some other meeting records, e.g. RecordingMeeting "b" while Id is "a".
  /// </summary>
  public bool RecordingElsewhere => Model.RecordingMeeting is not null && !RecordingHere;
  /// <summary>
  /// A take needs both the Recorded status and a non-empty audio path.
  /// </summary>
  public bool HasTake => Meeting.Status == MeetingStatus.Recorded && Meeting.Audio.Path.Length > 0;
  public bool NeedsNewRecording => MeetingRules.NeedsNewRecording(Meeting);
  public bool NeedsConsent => MeetingRules.NeedsConsent(Meeting);

  /// <summary>
  /// False while another meeting records, or when consent is needed and Agreed is still false.
  /// </summary>
  public bool CanStart => !RecordingElsewhere && (!NeedsConsent || Agreed);
  public bool NeedsSetup => MeetingRules.NeedsSetup(Ctx.State.Speech);
  public bool CanProcess => HasTake && !NeedsSetup;
  public bool ShowSetup => HasTake && NeedsSetup;

  public string Clock => MeetingTexts.Clock(Model.Seconds);
  /// <summary>
  /// Hides the level trace of another meeting's recording.
  /// </summary>
  public LevelTrace Trace => RecordingElsewhere ? LevelTrace.Empty : Model.Trace;

  private void UpdatePreview()
  {
    // The preview runs only when nothing records and no take exists, e.g. recording starts, should
    // becomes null and the preview ends.
    var should = Model.RecordingMeeting is null && !HasTake ? Microphone.InputId : null;
    if (should == previewed) return;
    previewed = should;
    if (should is not null) preview = Model.Preview(should);
    else if (preview is { } was) Model.EndPreview(was);
  }

  /// <summary>
  /// Silence is reported only for this meeting's own recording.
  /// </summary>
  public bool Silent => Model.Silent && RecordingHere;
  public LivePreview? Live => RecordingHere ? Model.Live : null;
  /// <summary>
  /// A denial is shown only while this meeting is not the one recording.
  /// </summary>
  public bool Denied => Model.Denied && !RecordingHere;

  public string ConsentTitle => Texts.Consent_Title;
  public string ConsentText => MeetingTexts.Format(Texts.Consent_Text,
    MeetingTexts.Retention(Ctx.State.MeetingSettings.AudioRetentionDays));
  public string AgreedText => Texts.Consent_Agreed;

  public string TakeText => MeetingTexts.Format(Texts.Record_Done,
    MeetingTexts.Clock(Meeting.Audio.Seconds));
  public string NeedsNewText => Texts.Record_NeedsNew;
  public string ProcessText => Texts.Record_Process;
  public string ProcessHint => Texts.Record_ProcessHint;
  /// <summary>
  /// A New meeting offers Start; any other status offers Again.
  /// </summary>
  public string StartText => Meeting.Status == MeetingStatus.New ? Texts.Record_Start : Texts.Record_Again;
  public string StopText => Texts.Record_Stop;
  public string ReplacesText => Texts.Record_Replaces;
  public string ElsewhereText => Texts.Record_Elsewhere;
  public string SilentText => PlatformTexts.RecorderSilent();
  public string OpenSettingsText => PlatformTexts.RecorderOpenSettings();
  public string LevelText => Texts.Record_Level;

  [RelayCommand(CanExecute = nameof(CanStart))]
  private async Task Start()
  {
    // Consent is asked through Model first; a refusal returns without starting.
    if (NeedsConsent && !await Model.ConsentAsync(Id)) return;
    await Model.StartRecordingAsync(Id);
  }

  [RelayCommand(CanExecute = nameof(RecordingHere))]
  private Task Stop() => Model.StopRecordingAsync();

  [RelayCommand]
  private Task Process() => Model.ProcessAsync(Id);

  /// <summary>Where the operating system keeps the permission the recorder is missing.</summary>
  [RelayCommand]
  private void OpenSettings() => Ctx.Shell.OpenSettings("ms-settings:privacy-microphone");
}

/// <summary>The meeting is being processed: extraction right after recording (no bar) or
/// transcription (with a bar).</summary>
public sealed class WorkingStepViewModel : StepViewModel
{
  private readonly Watches watches = new();

  public WorkingStepViewModel(MeetingContext ctx, string id, bool transcribing) : base(ctx, id)
  {
    Transcribing = transcribing;
    // Only Progress depends on MeetingProgress, so only it is re-raised.
    watches.On(ctx.State, p => { if (p == nameof(AppState.MeetingProgress)) OnPropertyChanged(nameof(Progress)); });
  }

  public override void Dispose() => watches.Dispose();

  public bool Transcribing { get; }
  public string Text => Transcribing ? Texts.Working_Transcribing : Texts.Working_Extracting;
  public string Note => Transcribing ? Texts.Working_TranscribingNote : Texts.Working_ExtractingNote;
  /// <summary>
  /// Yields 0 when MeetingProgress has no entry for this id.
  /// </summary>
  public double Progress => Ctx.State.MeetingProgress.GetValueOrDefault(Id);
  /// <summary>
  /// Extraction reports no progress, so its bar is indeterminate.
  /// </summary>
  public bool Indeterminate => !Transcribing;
}

/// <summary>A transcript without a result: extracting is what is missing.</summary>
public sealed partial class TranscribedStepViewModel : StepViewModel
{
  public TranscribedStepViewModel(MeetingContext ctx, string id) : base(ctx, id) { }
  public string Text => Texts.Transcribed_Text;
  public string FillText => Texts.Transcribed_Fill;
  /// <summary>
  /// Fill goes through the same ProcessAsync as Process and Retry.
  /// </summary>
  [RelayCommand]
  private Task Fill() => Model.ProcessAsync(Id);
}

/// <summary>What finished last time went wrong, with the button for going again. When the speech
/// tools are the problem the button cannot help, the check for them is offered instead.</summary>
public sealed partial class FailedStepViewModel : StepViewModel
{
  private readonly Watches watches = new();

  public FailedStepViewModel(MeetingContext ctx, Meeting meeting) : base(ctx, meeting.Id)
  {
    Meeting = meeting;
    Speech = new SpeechSetupViewModel(ctx, true);
    // Finishing the speech setup can turn ShowSetup off and bring back Retry.
    watches.On(ctx.State, p => { if (p == nameof(AppState.Speech)) OnPropertyChanged(nameof(ShowSetup)); });
  }

  public override void Dispose()
  {
    watches.Dispose();
    Speech.Dispose();
  }

  public override void Update(Meeting meeting)
  {
    Meeting = meeting;
    OnPropertyChanged(string.Empty);
  }

  public Meeting Meeting { get; private set; }
  public SpeechSetupViewModel Speech { get; }

  public string? ErrorText => Meeting.Error is { } error ? MeetingTexts.Error(error) : null;
  /// <summary>
  /// Setup replaces Retry only when transcription failed and speech still needs setup; ShowRetry is
  /// its inverse, so exactly one shows.
  /// </summary>
  public bool ShowSetup => MeetingRules.FailedTranscribing(Meeting) && MeetingRules.NeedsSetup(Ctx.State.Speech);
  public bool ShowRetry => !ShowSetup;
  public string RetryText => Texts.Failed_Retry;
  [RelayCommand]
  private Task Retry() => Model.ProcessAsync(Id);
}
