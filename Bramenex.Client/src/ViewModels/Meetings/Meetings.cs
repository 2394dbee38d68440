using System.Diagnostics.CodeAnalysis;
using Bramenex.Client.Api;
using Bramenex.Client.Audio;
using Bramenex.Client.Meetings;
using Bramenex.Client.Navigation;
using Bramenex.Client.Platform;
using Bramenex.Client.State;
using Bramenex.Client.Wire;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>What the Meeting screens share: the model with its data and the services the screens call on.</summary>
public sealed class MeetingContext(
    MeetingsModel model, INavigator nav, IDialogs dialogs, IFilePicker picker, IShell shell,
    IAudioDevices devices, IAppSettings settings, Func<IAudioPlayer> player, string dataDir)
{
    /// <summary>
    /// Windows settings URI that opens the microphone privacy page.
    /// </summary>
    public const string MicrophoneSettings = "ms-settings:privacy-microphone";
    public MeetingsModel Model { get; } = model;
    public AppState State => Model.State;
    public INavigator Nav { get; } = nav;
    public IDialogs Dialogs { get; } = dialogs;
    public IFilePicker Picker { get; } = picker;
    public IShell Shell { get; } = shell;
    public IAudioDevices Devices { get; } = devices;
    public IAppSettings Settings { get; } = settings;
    /// <summary>Makes a fresh player.</summary>
    public Func<IAudioPlayer> Player { get; } = player;
    /// <summary>The folder the client keeps its data in.</summary>
    public string DataDir { get; } = dataDir;
    // Seams a test can hold still: the time zone, the clock and the two questions asked of the filesystem.
    public TimeZoneInfo Zone { get; init; } = TimeZoneInfo.Local;
    public Func<DateTimeOffset> Now { get; init; } = () => DateTimeOffset.Now;
    public Func<string, bool> FileExists { get; init; } = File.Exists;
    public Func<string, bool> FolderExists { get; init; } = Directory.Exists;
    /// <summary>Reads an environment variable; a test can replace it.</summary>
    public Func<string, string?> Environment { get; init; } = System.Environment.GetEnvironmentVariable;
    /// <summary>The chat screens' context, when there is one.</summary>
    public Chats.ChatContext? Chats { get; init; }
    /// <summary>The settings panes but Meetings (the app passes <c>SettingsContext.Pane</c>).</summary>
    public Func<SettingsPane, object?>? Panes { get; init; }
    /// <summary>The page for a route, or null for a route these screens don't show.</summary>
    public PageViewModel? Page(Route route) => route switch
    {
        Route.Meetings => new MeetingsPageViewModel(this),
        Route.Meeting m => new MeetingPageViewModel(this, m.Id),
        Route.Settings s => new SettingsPageViewModel(this, s.Pane, Panes),
        _ => null,
    };
}

/// <summary>A screen for one meeting; <see cref="Update"/> hands it the newest state of the meeting.</summary>
public abstract class StepViewModel(MeetingContext ctx, string id) : ObservableObject, IDisposable
{
    protected MeetingContext Ctx { get; } = ctx;
    protected internal MeetingsModel Model => Ctx.Model;
    public string Id { get; } = id;
    public virtual void Update(Meeting m) { }
    /// <summary>Lets go of any files the screen holds; nothing by default.</summary>
    public virtual void ReleaseFiles() { }
    public virtual void Dispose() { }
}

/// <summary>Add a term the dictionary lacks: the word and what was heard in its place; a conflict is shown rather than resolved here.</summary>
public sealed partial class GlossaryTermViewModel : ObservableObject
{
    private readonly MeetingContext ctx;
    private readonly Func<bool> canReevaluate;
    private readonly Action close;
    private readonly string id, model;

    public GlossaryTermViewModel(MeetingContext ctx, Meeting meeting, string heard, Func<bool> canReevaluate, Action close)
    {
        this.ctx = ctx;
        this.canReevaluate = canReevaluate;
        this.close = close;
        (id, model) = (meeting.Id, meeting.Model);
        Heard = heard;
    }

    /// <summary>
    /// TrimEnd strips any trailing run of spaces and ellipses, so "Add term… " becomes "Add term".
    /// </summary>
    public string Heading => Texts.Meeting_GlossaryAdd.TrimEnd(' ', '…');
    public string Explanation => Texts.Meeting_GlossaryExplain;
    public string HeardLabel => Texts.Meeting_GlossaryHeard;
    public string TermLabel => Texts.Meeting_GlossaryTerm;
    public string CancelText => Texts.Common_Cancel;
    public string AddText => Texts.Meeting_GlossaryAddButton;

    [ObservableProperty] public partial string Heard { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAdd))]
    [NotifyCanExecuteChangedFor(nameof(AddCommand))]
    public partial string Term { get; set; } = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanAdd))]
    [NotifyPropertyChangedFor(nameof(CanAnswer))]
    [NotifyCanExecuteChangedFor(nameof(AddCommand))]
    [NotifyCanExecuteChangedFor(nameof(ReevaluateCommand))]
    public partial bool Busy { get; private set; }

    [ObservableProperty] public partial string? Error { get; private set; }

    /// <summary>Null while the term is still being entered; then what follows the saved term.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Entering), nameof(Question), nameof(Offers), nameof(LaterText))]
    public partial GlossaryOutcome? Outcome { get; private set; }

    public bool Entering => Outcome is null;
    public bool Offers => Outcome == GlossaryOutcome.OfferReevaluate;
    /// <summary>
    /// A term of only whitespace can't be added; Heard isn't checked here, only in Add.
    /// </summary>
    public bool CanAdd => !Busy && Term.Trim().Length > 0;
    public bool CanAnswer => !Busy;
    /// <summary>
    /// A null outcome falls through to the saved text as well.
    /// </summary>
    public string Question => Outcome switch
    {
        GlossaryOutcome.OfferReevaluate => Texts.Meeting_GlossaryAskReevaluate,
        GlossaryOutcome.TeamGlossary => Texts.Meeting_GlossaryTeam,
        _ => Texts.Meeting_GlossarySaved,
    };
    public string Consequence => $"{Texts.Meeting_GlossaryReevaluateIntro} {Texts.Meeting_ReevaluateConsequence}";
    /// <summary>
    /// The dismiss button reads as postponing only while re-evaluation is offered; otherwise it
    /// finishes.
    /// </summary>
    public string LaterText => Offers ? Texts.Meeting_GlossaryLater : Texts.Common_Finish;
    public string ReevaluateText => Texts.Meeting_ReevaluateTitle;

    /// <summary>
    /// Cancel isn't gated by Busy, so it closes even while a save is running.
    /// </summary>
    [RelayCommand]
    private void Cancel() => close();

    [RelayCommand(CanExecute = nameof(CanAdd))]
    private async Task Add()
    {
        // Both texts are trimmed before validation and saving, matching the trimmed length that
        // CanAdd checks.
        var (term, heard) = (Term.Trim(), Heard.Trim());
        if (!MeetingRules.GlossaryTextsAcceptable(term, heard))
        {
            Error = Texts.Meeting_GlossaryInvalid;
            return;
        }
        // Setting Busy before the await disables both Add and Reevaluate, so a second click can't
        // start a parallel save; the finally always clears it.
        Busy = true;
        // Error is cleared only once validation has passed, so an invalid entry replaces any
        // earlier message.
        Error = null;
        // Only CoreException and cancellation are shown as an error; any other exception
        // propagates.
        try
        {
            var added = await ctx.Model.AddGlossaryTermAsync(term, heard);
            // canReevaluate is asked only after the term is saved, so the offer reflects the state
            // at that moment, not when the dialog opened.
            Outcome = MeetingRules.AfterGlossaryAdd(added.TeamInEffect, canReevaluate());
        }
        catch (Exception e) when (e is CoreException or OperationCanceledException)
        {
            // A term that already exists is named for what it is.
            Error = e is CoreException { Code: "conflict" } ? Texts.Meeting_GlossaryConflict : MeetingTexts.Error(e);
        }
        finally { Busy = false; }
    }

    [RelayCommand(CanExecute = nameof(CanAnswer))]
    private async Task Reevaluate()
    {
        Busy = true;
        Error = null;
        try
        {
            await ctx.Model.ReevaluateAsync(id, model);
            // The dialog closes only on success; on failure it stays open with the error and can
            // be retried.
            close();
        }
        catch (Exception e) when (e is CoreException or OperationCanceledException)
        {
            Error = MeetingTexts.Error(e);
        }
        finally { Busy = false; }
    }
}
