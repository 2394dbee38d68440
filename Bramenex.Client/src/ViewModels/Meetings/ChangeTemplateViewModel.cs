using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Api;
using Bramenex.Client.Meetings;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>
/// Changes the template of a meeting; on a running or paused one that resets the filled-in data.
/// </summary>
public sealed partial class ChangeTemplateViewModel : ObservableObject {
    private readonly MeetingContext ctx;
    private readonly string id;
    private readonly string current;

    /// <summary>
    /// A meeting that has a template but no fields yet: picking the same template again still
    /// counts as a change.
    /// </summary>
    private readonly bool repick;

    private readonly Action close;

    public ChangeTemplateViewModel(MeetingContext ctx, Meeting meeting, Action close) {
        this.ctx = ctx;
        this.close = close;
        id = meeting.Id;
        current = meeting.Template;

        // Example: a meeting with template "a" and no fields may pick "a" again. With fields,
        // picking "a" leaves Change disabled.
        repick = meeting.Template != "" && meeting.Fields.Count == 0;

        // On a meeting whose fields are filled or being filled, the footer warns of the reset whichever template is
        // picked.
        var refills = meeting.Status is MeetingStatus.Extracting or MeetingStatus.Review or MeetingStatus.Done;

        Picker = new TemplatePicker(ctx, close,
            t => refills
                ? Texts.Meeting_ChangeTemplateConsequence
                : t.Length == 0 ? Texts.NewMeeting_FooterNone : Texts.NewMeeting_FooterTemplate,
            current,
            meeting.TemplateName
        );

        // `CanChange` reads `Picker.Template`, so both the property and the command must be
        // re-raised when it changes.
        Picker.PropertyChanged += (_, e) => {
            if (e.PropertyName == nameof(TemplatePicker.Template)) {
                OnPropertyChanged(nameof(CanChange));
                ChangeCommand.NotifyCanExecuteChanged();
            }
        };
    }

    public string CancelText => Texts.Common_Cancel;

    public string Heading => Texts.Meeting_ChangeTemplateTitle;

    public TemplatePicker Picker { get; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanChange)), NotifyCanExecuteChangedFor(nameof(ChangeCommand))]
    public partial bool Busy { get; private set; }

    [ObservableProperty] public partial string? Error { get; private set; }

    /// <summary>
    /// Why the change was refused, carried separately from the generic message.
    /// </summary>
    [ObservableProperty] public partial string? Reason { get; private set; }

    public bool CanChange => !Busy && (Picker.Template.Value != current || repick);

    [RelayCommand]
    private void Cancel() => close();

    [RelayCommand(CanExecute = nameof(CanChange))]
    private async Task Change() {
        // Disables the command, so a second click can't start another change while one is awaited.
        Busy = true;
        Error = null;
        Reason = null;
        try {
            await ctx.Model.ChangeTemplateAsync(id, Picker.Template.Value);
            // Closes only on success. On failure the dialog stays open and shows `Error`.
            close();
        } catch (Exception e) when (e is CoreException or OperationCanceledException) {
            Error = MeetingTexts.Error(e);
            Reason = e is CoreException c ? MeetingTexts.TemplateReason(c) : null;
        } finally {
            Busy = false;
        }
    }
}
