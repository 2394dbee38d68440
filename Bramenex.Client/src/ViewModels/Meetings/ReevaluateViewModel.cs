/*
 * Backs the sheet that reruns a meeting's evaluation. It keeps the meeting's id and starts the
 * model picker at the meeting's current model. Reevaluate sends the id and the picked model to the
 * meeting model and closes the sheet on success. Busy disables the command while a call runs, and
 * a CoreException or a cancellation becomes an Error message.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Api;
using Bramenex.Client.Meetings;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>The Reevaluate sheet: reruns the evaluation of a meeting with a chosen model.</summary>
public sealed partial class ReevaluateViewModel : ObservableObject {
    private readonly MeetingContext ctx;
    private readonly string id;
    private readonly Action close;

    public ReevaluateViewModel(MeetingContext ctx, Meeting meeting, Action close) {
        this.ctx = ctx;
        this.close = close;
        id = meeting.Id;
        Models = new ModelPicker(ctx, meeting.Model);
    }

    public string CancelText => Texts.Common_Cancel;
    public string Heading => Texts.Meeting_ReevaluateTitle;
    public string Consequence => Texts.Meeting_ReevaluateIntro + " " + Texts.Meeting_ReevaluateConsequence;
    public ModelPicker Models { get; }
    /// <summary>
    /// Each change of Busy re-raises CanReevaluate and the command's CanExecute, so the button is
    /// disabled during a call and enabled again after it.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CanReevaluate))] [NotifyCanExecuteChangedFor(nameof(ReevaluateCommand))]
    public partial bool Busy { get; private set; }
    [ObservableProperty] public partial string? Error { get; private set; }
    public bool CanReevaluate => !Busy;

    [RelayCommand]
    private void Cancel() => close();

    [RelayCommand(CanExecute = nameof(CanReevaluate))]
    private async Task Reevaluate() {
        Busy = true;
        // Clears the message from an earlier failed attempt before the retry.
        Error = null;
        try {
            await ctx.Model.ReevaluateAsync(id, Models.Value);
            close();
        } catch (Exception e) when (e is CoreException or OperationCanceledException) {
            Error = MeetingTexts.Error(e);
        } finally { Busy = false; }
    }
}
