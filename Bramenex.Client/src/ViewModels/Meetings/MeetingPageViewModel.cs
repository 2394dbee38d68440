using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Chats;
using Bramenex.Client.Meetings;
using Bramenex.Client.Navigation;
using Bramenex.Client.Platform;
using Bramenex.Client.State;
using Bramenex.Client.ViewModels.Chats;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Meetings;

/// One meeting: its status, what to do about it, and the meeting itself.
/// The meeting's status settles the step shown.
public sealed partial class MeetingPageViewModel : PageViewModel, IDisposable
{
    private readonly MeetingContext ctx;
    private readonly Watches watches = new();
    private StepKind kind;

    // Speaking with the meeting. Cited answers select their segments
    // in the review.
    [ObservableProperty]
    public partial MeetingChatViewModel? MeetingChat { get; private set; }

    /// <summary>
    /// Replacing or clearing the chat disposes the previous one here, so UpdateChat never disposes
    /// it itself.
    /// </summary>
    partial void OnMeetingChatChanged(MeetingChatViewModel? oldValue, MeetingChatViewModel? newValue) =>
        oldValue?.Dispose();

    [ObservableProperty]
    public partial double RoomWidth { get; set; }

    partial void OnRoomWidthChanged(double value) => UpdateColumns();

    /// <summary>
    /// Depends on RoomWidth and on whether a chat is open. It raises no change of its own, so
    /// UpdateColumns announces it.
    /// </summary>
    public bool TranscriptShown =>
        MeetingLayout.ShowsTranscript(MeetingChat is not null, RoomWidth);

    private void UpdateChat()
    {
        OnPropertyChanged(nameof(ChatShown));
        if (ctx.Chats is null || !ChatAvailable || !ChatShown)
        {
            MeetingChat = null;
            return;
        }
        // Only a meeting in review or done cites its segments; a chat that cites
        // differently than the meeting now allows is opened again.
        var status = ctx.Model.Full(Id)?.Status;
        var cites = status is MeetingStatus.Review or MeetingStatus.Done;
        // With no chat open, null never equals a bool, so a new chat is built. A kept chat only
        // gets Update, which leaves its state in place.
        if (MeetingChat?.Cites == cites)
        {
            MeetingChat.Update();
            return;
        }
        // The meeting is read through a delegate each time, so the chat sees the current row
        // rather than a copy from when it opened.
        MeetingChat = new MeetingChatViewModel(
            ctx.Chats,
            Id,
            () => ctx.Model.Full(Id),
            SelectInReview,
            cites ? Cite : null,
            () => _ = ctx.Model.LoadAsync(Id));
    }

    private void Cite(IReadOnlyList<int> segments)
    {
        SelectInReview(MeetingChatRules.SegmentSelection(segments));
        // A quote opens the review, so the chat no longer needs the page beside
        // it: keeping a panel that crowds the one the quote asked for is not
        // kindness, and the chat is the reader's to show again.
        if (!TranscriptShown)
            ChatShown = false;
    }

    private void UpdateColumns()
    {
        if (Step is MeetingColumnsViewModel columns)
            columns.TranscriptShown = TranscriptShown;
        OnPropertyChanged(nameof(TranscriptShown));
    }

    private void SelectInReview(string selection)
    {
        if (Step is MeetingColumnsViewModel columns)
            columns.SelectFromElsewhere(selection);
    }

    public MeetingPageViewModel(MeetingContext ctx, string id)
    {
        this.ctx = ctx;
        Id = id;
        // The row settles the kind; until it does there is always something to show.
        Step = new MessageStepViewModel(ctx, id, "", true);
        watches.On(
            ctx.Model,
            property =>
            {
                switch (property)
                {
                    case nameof(MeetingsModel.Detail)
                    or nameof(MeetingsModel.RecordingMeeting)
                    or nameof(MeetingsModel.Notices):
                        Refresh();
                        break;
                    case nameof(MeetingsModel.Alert):
                        OnPropertyChanged(nameof(Alert));
                        break;
                }
            }
        );
        watches.On(
            ctx.State,
            property =>
            {
                if (property is nameof(AppState.Meetings) or nameof(AppState.Speech))
                    Refresh();
                if (property == nameof(AppState.MeetingSettings))
                    OnPropertyChanged(nameof(Expert));
            }
        );
        if (ctx.Chats is { } chats)
        {
            watches.On(
                chats.Model,
                property =>
                {
                    if (property == nameof(ChatsModel.MeetingChatShown))
                        Refresh();
                }
            );
        }
        // Runs after every watch is registered, so a change arriving during construction cannot be
        // missed.
        Refresh();
    }

    /// The open-with-it flag is spent when the page is left.
    public void Dispose()
    {
        // Watches go first, so no late change can refresh into a step that is already disposed.
        watches.Dispose();
        Step.Dispose();
        MeetingChat?.Dispose();
        // Still on this meeting it is opened again, not left; the flag is spent
        // only when the page is left.
        if (ctx.Nav.Current != new Route.Meeting(Id))
            ctx.Chats?.Model.ForgetMeetingChat(Id);
    }

    public string Id { get; }
    private Meeting? Meeting => ctx.Model.Meeting(Id);

    // --- header ---

    public override string Title => Meeting?.Title ?? Texts.Nav_Meetings;
    public string StatusText => Meeting is { } m ? ctx.Model.StatusText(m) : "";
    public string TemplateText => Meeting is { } m ? MeetingTexts.TemplateLine(m) : "";
    public string? Notice => ctx.Model.Notice(Id);
    public string? Alert => ctx.Model.Alert;

    // --- menu ---

    public string BackText => Texts.Meetings_All;
    public string MoreText => Texts.Meetings_More;
    public string DeleteAudioText => Texts.Meeting_DeleteAudio;
    public string ChangeTemplateText => Texts.Meeting_ChangeTemplate;
    /// <summary>
    /// A missing or empty audio path counts as no recording. The meeting being recorded right now
    /// can never lose its audio.
    /// </summary>
    public bool CanDeleteAudio => Meeting is { Audio.Path.Length: > 0 } m && ctx.Model.RecordingMeeting != Id;

    /// "Process Again" is the command that begins processing from what is already
    /// there: the recording stays and the work starts over from the top (see
    /// `ProcessAgain`). It is offered exactly where "Delete Audio" is,
    /// because a meeting without a recording has nothing to start over from — and
    /// only while the meeting is not being worked on.
    public bool CanProcessAgain =>
        CanDeleteAudio && Meeting is { Status: MeetingStatus.Transcribed or MeetingStatus.Review or MeetingStatus.Done or MeetingStatus.Failed };

    public string CheckText =>
        Meeting is { Checked: true } ? Texts.Meetings_Uncheck : Texts.Meetings_Check;

    [RelayCommand]
    private Task ToggleChecked() => Meeting is { } m ? ctx.Model.SetCheckedAsync(Id, !m.Checked) : Task.CompletedTask;

    // --- speaking with the meeting ---
    public bool ChatAvailable => ctx.Model.Full(Id) is { } m && MeetingRules.HasChat(m);
    public string ChatText => ChatTexts.MeetingChat_Title;
    public string ChatHelp => ChatTexts.MeetingChat_Help;

    public bool ChatShown
    {
        get => ctx.Chats?.Model.MeetingChatShown ?? false;
        set
        {
            if (ctx.Chats is { } chats)
                chats.Model.MeetingChatShown = value;
        }
    }

    public bool CanChangeTemplate => Meeting is { Working: false } && ctx.Model.RecordingMeeting != Id;

    // --- the change overlay (at most one) ---

    [ObservableProperty]
    public partial object? Dialog { get; private set; }

    public ChangeTemplateViewModel? ChangeTemplateDialog => Dialog as ChangeTemplateViewModel;
    public ReevaluateViewModel? ReevaluateDialog => Dialog as ReevaluateViewModel;
    public GlossaryTermViewModel? GlossaryDialog => Dialog as GlossaryTermViewModel;

    // --- usage (an expert setting) ---
    public bool Expert => ctx.State.MeetingSettings.Expert;
    public string UsageText => Texts.Meeting_Usage;

    [RelayCommand]
    private void ShowUsage()
    {
        if (Expert)
            Dialog = new UsageViewModel(ctx, Id, () => Dialog = null);
    }

    /// Asked for by the step's columns, with the term as it was heard.
    private void AddToGlossary(string heard)
    {
        if (Meeting is { } m)
            Dialog = new GlossaryTermViewModel(ctx, m, heard, () => CanReevaluate, () => Dialog = null);
    }

    public string ReevaluateText => Texts.Meeting_Reevaluate;

    public bool CanReevaluate =>
        Meeting is { } m && MeetingRules.CanReevaluate(m) && ctx.Model.RecordingMeeting != Id;

    [RelayCommand]
    private void Reevaluate()
    {
        // Checked again here, since the menu state may be stale by the time the command runs.
        if (Meeting is { } m && CanReevaluate)
            Dialog = new ReevaluateViewModel(ctx, m, () => Dialog = null);
    }

    [RelayCommand]
    private void ChangeTemplate()
    {
        if (Meeting is { } m && CanChangeTemplate)
            Dialog = new ChangeTemplateViewModel(ctx, m, () => Dialog = null);
    }

    /// The two speakers that are really one, joined after a confirmation.
    public string JoinSpeakersText => Texts.Meeting_JoinSpeakers;
    public bool CanJoinSpeakers =>
        Meeting is { } m && MeetingRules.CanJoinSpeakers(m) && ctx.Model.RecordingMeeting != Id;

    [RelayCommand]
    private async Task JoinSpeakers()
    {
        if (Meeting is not { } m || !CanJoinSpeakers)
            return;
        // The message depends on whether there is a recording and whether the
        // meeting is done.
        var message = MeetingTexts.JoinSpeakersMessage(m.Audio.Path.Length > 0, m.Status == MeetingStatus.Done);
        var confirmation = new Confirmation(Texts.Meeting_JoinSpeakersTitle, message, Texts.Meeting_JoinSpeakersConfirm, true);
        if (await ctx.Dialogs.ConfirmAsync(confirmation))
            await ctx.Model.JoinSpeakersAsync(Id);
    }

    public string ProcessAgainText => Texts.Meeting_ProcessAgain;

    /// "Delete Meeting" is the command that takes the meeting out of the list, its
    /// recording with it; it needs nothing of its status.
    public string DeleteMeetingText => Texts.Meeting_DeleteMeeting;

    [ObservableProperty]
    public partial StepViewModel Step { get; private set; }
    public StepKind Kind => kind;

    [RelayCommand]
    private void Back() => ctx.Nav.Navigate(new Route.Meetings());

    [RelayCommand]
    private void DismissAlert() => ctx.Model.Alert = null;

    /// Deletes the current meeting with its audio, after a confirmation that
    /// states the exact effect. The step lets go of its files first.
    [RelayCommand]
    private async Task DeleteMeeting()
    {
        if (Meeting is not { } m || !await MeetingActions.ConfirmDeleteMeeting(ctx, m.Title))
            return;
        // The step lets go of its files before the model deletes them.
        Step.ReleaseFiles();
        await ctx.Model.DeleteAsync(Id);
    }

    [RelayCommand]
    private async Task ProcessAgain()
    {
        var confirmation = new Confirmation(Texts.Meeting_ProcessAgainTitle, Texts.Meeting_ProcessAgainMessage, Texts.Meeting_ProcessAgainConfirm, true);
        if (await ctx.Dialogs.ConfirmAsync(confirmation))
            await ctx.Model.ProcessAsync(Id, again: true);
    }

    [RelayCommand]
    private async Task DeleteAudio()
    {
        // The message says what survives: the transcript, when there is one.
        var keeps = ctx.Model.Full(Id)?.Transcript.Count > 0;
        var message = keeps ? Texts.Meeting_DeleteAudioKeeps : Texts.Meeting_DeleteAudioNew;
        if (await ctx.Dialogs.ConfirmAsync(new Confirmation(Texts.Meeting_DeleteAudioTitle, message, Texts.Common_Delete, true)))
        {
            Step.ReleaseFiles();
            await ctx.Model.DeleteAudioAsync(Id);
        }
    }

    // --- deciding the step ---
    public static StepKind KindOf(Meeting? full, bool notice) => full is { } m
        ? m.Status switch
        {
            MeetingStatus.New or MeetingStatus.Recorded => StepKind.Record,
            MeetingStatus.Transcribing => StepKind.Transcribing,
            MeetingStatus.Transcribed => StepKind.Transcribed,
            MeetingStatus.Extracting => StepKind.Extracting,
            // A failure that needs a new recording goes back to recording.
            MeetingStatus.Failed when MeetingRules.NeedsNewRecording(m) => StepKind.Record,
            MeetingStatus.Failed => StepKind.Failed,
            MeetingStatus.Review => StepKind.Review,
            MeetingStatus.Done => StepKind.Done,
            _ => StepKind.Unknown,
        }
        : notice ? StepKind.None : StepKind.Loading;

    // --- reacting ---
    private void Refresh()
    {
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(StatusText));
        OnPropertyChanged(nameof(TemplateText));
        OnPropertyChanged(nameof(Notice));
        OnPropertyChanged(nameof(CanDeleteAudio));
        OnPropertyChanged(nameof(CanProcessAgain));
        OnPropertyChanged(nameof(CanChangeTemplate));
        OnPropertyChanged(nameof(CheckText));
        OnPropertyChanged(nameof(CanReevaluate));
        OnPropertyChanged(nameof(CanJoinSpeakers));
        // The chat button, and the panel opened or closed with it.
        OnPropertyChanged(nameof(ChatAvailable));
        UpdateChat();
        var full = ctx.Model.Full(Id);
        // The kind is worked out after UpdateChat, from the same Full(Id) the chat just used.
        var kind = KindOf(full, Notice is not null);
        // Same kind: the current step instance and whatever it holds are kept.
        if (kind == this.kind)
        {
            // Kind unchanged — push the new data into the existing step.
            if (full is not null)
                Step.Update(full);
            UpdateColumns();
            return;
        }
        this.kind = kind;
        var old = Step;
        Step = kind switch
        {
            StepKind.Loading => new MessageStepViewModel(ctx, Id, "", true),
            StepKind.None => new MessageStepViewModel(ctx, Id, "", false),
            StepKind.Record => new RecordStepViewModel(ctx, full!),
            StepKind.Transcribing => new WorkingStepViewModel(ctx, Id, true),
            StepKind.Extracting => new WorkingStepViewModel(ctx, Id, false),
            StepKind.Transcribed => new TranscribedStepViewModel(ctx, Id),
            StepKind.Failed => new FailedStepViewModel(ctx, full),
            StepKind.Review => new ReviewViewModel(ctx, full!),
            StepKind.Done => new DoneViewModel(ctx, full!),
            _ => new MessageStepViewModel(ctx, Id, Texts.Meeting_UnknownStatus, false),
        };
        // Only the steps with columns show the glossary's actions.
        if (Step is MeetingColumnsViewModel columns)
            columns.GlossaryRequested = AddToGlossary;
        // The new step starts with the page's current transcript setting.
        UpdateColumns();
        OnPropertyChanged(nameof(Kind));
        // The old step is disposed only after Step already points to its successor, so bindings
        // never see a disposed step.
        old.Dispose();
    }
}

/// <summary>
/// Busy is true only for the loading placeholder. The no-meeting and unknown-status messages are
/// still.
/// </summary>
public sealed class MessageStepViewModel : StepViewModel
{
    public MessageStepViewModel(MeetingContext ctx, string id, string text, bool busy) : base(ctx, id)
    {
        Text = text;
        Busy = busy;
    }
    public string Text { get; }
    public bool Busy { get; }
}
