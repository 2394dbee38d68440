using System.Diagnostics.CodeAnalysis;
using Bramenex.Client.Api;
using Bramenex.Client.Platform;
using Bramenex.Client.Settings;
using Bramenex.Client.ViewModels.Meetings;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Settings;

/// <summary>
/// What status says about skill sync, and the buttons that turn it on, give it a new
/// code or turn it off.
/// </summary>
public sealed partial class SkillSyncViewModel : ObservableObject, IDisposable
{
    private readonly SettingsContext ctx;
    private readonly Watches watches = new();

    public SkillSyncViewModel(SettingsContext ctx)
    {
        this.ctx = ctx;
        // A change to SkillSync or Team raises a change with an empty name, which refreshes every
        // property here, since nearly all of them derive from Sync or Team.
        watches.On(ctx.State, p =>
        {
            if (p is "SkillSync" or "Team")
            {
                OnPropertyChanged(string.Empty);
            }
        });
        // Shown also depends on SigningIn, so a sign-in starting or ending has to refresh the
        // panel too.
        watches.On(ctx.Setup, p =>
        {
            if (p == "SigningIn")
            {
                OnPropertyChanged(string.Empty);
            }
        });
    }

    /// <summary>
    /// Drops the handlers on State and Setup; without this they stay subscribed.
    /// </summary>
    public void Dispose() => watches.Dispose();

    private Wire.SkillSync Sync => ctx.State.SkillSync;

    /// Shown whenever someone is signed in and no sign-in is under way.
    public bool Shown => !ctx.Setup.SigningIn && (ctx.State.Team?.SignedIn ?? false);

    public string Header => SettingsTexts.SkillSync_Header;

    public bool IsOn => Sync.State == "on";

    public bool KeyChanged => Sync.State == "key_changed";

    /// <summary>
    /// Any state other than "on" or "key_changed", an unknown one included, reads as off.
    /// </summary>
    public bool IsOff => !IsOn && !KeyChanged;

    public string SyncLabel => SettingsTexts.SkillSync_Sync;
    public string OnText => SettingsTexts.SkillSync_On;
    public string LastSyncedLabel => SettingsTexts.Team_LastSynced;

    /// Relative to now; null when unknown.
    public string? LastSynced => SettingsRules.Relative(Sync.SyncedAt, ctx.Now(), ctx.Zone);

    public bool ShowLastSynced => IsOn && LastSynced is not null;

    public string KeyChangedText => SettingsTexts.SkillSync_KeyChanged;
    public string IntroText => SettingsTexts.SkillSync_Intro;

    /// The API's error in words, except that "invalid" reads as too many attempts.
    public string? SyncError => Sync.Error is not { } error ? null
        : error.Code == "invalid" ? SettingsTexts.SkillSync_TooMany
        : SettingsRules.ErrorText(error);

    /// A tap action's own failure, which nothing else displays, so is not left silent.
    [ObservableProperty]
    public partial string? ActionError { get; private set; }

    public string NewCodeText => SettingsTexts.SkillSync_NewCodeEllipsis;
    public string OffText => SettingsTexts.SkillSync_OffEllipsis;
    public string EnterNewCodeText => SettingsTexts.SkillSync_EnterNewCode;
    public string TurnOnText => SettingsTexts.SkillSync_OnEllipsis;

    /// Off only offers itself while on or key-changed; off the offer is to turn it on.
    public bool ShowOff => IsOn || KeyChanged;

    /// The code step, present while it is open.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(EditorOpen))]
    public partial SkillSyncEditorViewModel? Editor { get; private set; }

    public bool EditorOpen => Editor is not null;

    // Turn on and New code both open the code step; the title and confirm say how it differs.
    [RelayCommand]
    private void TurnOn() => Open(newCode: false);

    [RelayCommand]
    private void NewCode() => Open(newCode: true);

    private void Open(bool newCode)
    {
        ActionError = null;
        // Opening again replaces any open code step, and closing sets Editor to null, which also
        // flips EditorOpen.
        Editor = new SkillSyncEditorViewModel(ctx, newCode, close: () => Editor = null);
    }

    [RelayCommand]
    private async Task TurnOff()
    {
        ActionError = null;
        if (!await ctx.Dialogs.ConfirmAsync(new Confirmation(
                SettingsTexts.SkillSync_OffTitle, SettingsTexts.SkillSync_OffMessage,
                SettingsTexts.SkillSync_Off, Destructive: true)))
        {
            // Declining changes nothing and shows no error.
            return;
        }

        try
        {
            // Unlike the code step, nothing is written to ctx.State here, so the display changes
            // only when State next reports SkillSync.
            await ctx.Setup.Api().StopSkillSyncAsync();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation propagates; any other failure is shown here, since nothing else would
            // show it.
            ActionError = ErrorTexts.For(ex);
        }
    }
}
