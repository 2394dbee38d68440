/*
 * Backs the form for creating a meeting. The constructor seeds three things: a placeholder title
 * from the context's current time and zone, a template picker preset to the default template, and
 * a model picker with no model chosen. Create sends the trimmed title, the template and the model
 * to the meeting model, then closes the form on success. A CoreException fills Error and Reason
 * instead.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Api;
using Bramenex.Client.Meetings;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Meetings {
    /// <summary>The new-meeting form: an optional title, a template and a model. An empty Title
    /// passes no title to the create call.</summary>
    public sealed partial class NewMeetingViewModel : ObservableObject, IDisposable {
        private readonly MeetingContext ctx;
        private readonly Action close;

        public NewMeetingViewModel(MeetingContext ctx, Action close) {
            this.ctx = ctx;
            this.close = close;
            TitlePlaceholder = MeetingTexts.DefaultTitle(ctx.Now(), ctx.Zone);
            // The footer lambda receives the template path, and an empty path shows the
            // no-template footer. If no template is marked default, the picker starts at the empty
            // path.
            Picker = new TemplatePicker(ctx, close, t => t.Length == 0 ? Texts.NewMeeting_FooterNone : Texts.NewMeeting_FooterTemplate,
                current: ctx.State.MeetingTemplates.FirstOrDefault(m => m.IsDefault)?.Path ?? "");
            Models = new ModelPicker(ctx, "");
        }

        public void Dispose() {
        }

        public string Heading => Texts.Meetings_New;
        public string TitleLabel => Texts.NewMeeting_TitleLabel;
        public string TitleHint => Texts.NewMeeting_TitleHint;
        public string CancelText => Texts.Common_Cancel;
        public string CreateText => Texts.NewMeeting_Create;
        public Task Loading => Models.Loading;

        [ObservableProperty] private string title = "";
        public string TitlePlaceholder { get; }
        public TemplatePicker Picker { get; }
        public ModelPicker Models { get; }
        [ObservableProperty] public partial string? Error { get; private set; }
        [ObservableProperty] public partial string? Reason { get; private set; }
        [ObservableProperty] public partial bool Busy { get; private set; }

        [RelayCommand]
        private void Cancel() => close();

        [RelayCommand]
        private async Task Create() {
            // Busy blocks a second create while one is in flight, and the finally block clears it
            // whatever the outcome.
            if (Busy) return;
            Busy = true;
            try {
                var t = Title.Trim();
                // Empty strings become null here. A title of "  " trims to "" and is sent as null,
                // and so is an unchosen model.
                await ctx.Model.CreateAsync(t.Length == 0 ? null : t, Picker.Template.Value, Models.Value.Length == 0 ? null : Models.Value);
                close();
            } catch (CoreException e) {
                Error = MeetingTexts.Error(e);
                Reason = MeetingTexts.TemplateReason(e);
            } finally { Busy = false; }
        }
    }
}
