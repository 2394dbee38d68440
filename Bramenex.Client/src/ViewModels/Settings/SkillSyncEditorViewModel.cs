using System.Diagnostics.CodeAnalysis;
using Bramenex.Client.Api;
using Bramenex.Client.Platform;
using Bramenex.Client.Settings;
using Bramenex.Client.Wire;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Settings;

/// <summary>
/// The code step for turning skill sync on or giving it a new code. Reset is offered
/// with a new code, and when turning on once the code turns out to be wrong.
/// </summary>
public sealed partial class SkillSyncEditorViewModel : ObservableObject
{
    private readonly SettingsContext ctx;
    private readonly bool newCode;
    private readonly Action close;

    public SkillSyncEditorViewModel(SettingsContext ctx, bool newCode, Action close)
    {
        this.ctx = ctx;
        this.newCode = newCode;
        this.close = close;
        // The field is set directly, so no change or CanExecute notification fires from the
        // constructor.
        code = "";
    }

    /// Turn on or New code.
    public string Title => newCode ? SettingsTexts.SkillSync_NewCodeTitle : SettingsTexts.SkillSync_TurnOnTitle;

    public string Text => newCode ? SettingsTexts.SkillSync_NewCodeText : SettingsTexts.SkillSync_TurnOnText;
    public string CodeLabel => SettingsTexts.SkillSync_Code;
    public string GenerateText => SettingsTexts.SkillSync_Generate;
    public string KeepText => SettingsTexts.SkillSync_Keep;
    public string ResetText => SettingsTexts.SkillSync_ResetEllipsis;
    public string CancelText => SettingsTexts.Common_Cancel;
    public string ConfirmText => newCode ? SettingsTexts.SkillSync_ChangeCode : SettingsTexts.SkillSync_TurnOn;

    /// <summary>
    /// Editing the code re-evaluates Confirm and Reset, whose CanExecute checks the code.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConfirmCommand), nameof(ResetCommand))]
    private string code;

    /// <summary>
    /// Busy re-evaluates all four commands, so nothing can start, and the step can't be cancelled,
    /// while a call runs.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConfirmCommand), nameof(ResetCommand), nameof(GenerateCommand), nameof(CancelCommand))]
    public partial bool Busy { get; private set; }

    [ObservableProperty]
    public partial string? Error { get; private set; }

    /// The code was refused as a wrong password.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowReset))]
    public partial bool Wrong { get; private set; }

    /// A new code always has an old one to revert to, so it has this from the first; and
    /// a turn on gets it once the code turns out to be wrong.
    public bool ShowReset => Wrong || newCode;

    private bool Usable => !Busy && SyncCode.Usable(Code);
    private bool Idle => !Busy;

    [RelayCommand(CanExecute = nameof(Idle))]
    private void Generate() => Code = SyncCode.New();

    [RelayCommand(CanExecute = nameof(Idle))]
    private void Cancel() => close();

    [RelayCommand(CanExecute = nameof(Usable))]
    private Task Confirm() => Run(reset: false);

    [RelayCommand(CanExecute = nameof(Usable))]
    private async Task Reset()
    {
        // Declining the confirmation does nothing, and leaves any shown Error in place.
        if (await ctx.Dialogs.ConfirmAsync(new Confirmation(
                SettingsTexts.SkillSync_ResetTitle, SettingsTexts.SkillSync_ResetMessage,
                SettingsTexts.SkillSync_Reset, Destructive: true)))
        {
            await Run(reset: true);
        }
    }

    // One call serves turning on, a new code and a reset; what differs goes on the request.
    private async Task Run(bool reset)
    {
        // Set before the first await, so a second tap can't start a parallel request.
        Busy = true;
        Error = null;
        try
        {
            var api = ctx.Setup.Api();
            // Which code argument carries Code, and the reset flag, is what tells the three cases
            // apart.
            SkillSync sync = reset
                ? await api.SetSkillSyncAsync(Code, newCode: null, reset: true)
                : newCode
                    ? await api.SetSkillSyncAsync(null, newCode: Code, reset: false)
                    : await api.SetSkillSyncAsync(Code, null, reset: false);

            // The new state at once rather than left to the next poll.
            ctx.State.SkillSync = sync;

            // Closes only on success; on failure the step stays open with its error.
            close();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Recomputed on every failure, so a later failure of another kind clears it and
            // ShowReset falls back to newCode.
            Wrong = ex is CoreException { Code: "wrong_password" };
            Error = ErrorTexts.For(ex);
        }
        finally
        {
            // Runs on success, on failure and when cancellation propagates, so the commands are
            // always enabled again.
            Busy = false;
        }
    }
}
