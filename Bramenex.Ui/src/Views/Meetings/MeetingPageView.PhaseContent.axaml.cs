using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Meetings;

public sealed partial class MeetingPageView
{
    /// <summary>
    /// Each call builds a fresh control instance.
    /// </summary>
    internal static class PhaseContentBuilders
    {
        public static Control BuildSpeechSetupPanel()
        {
            var panel = new StackPanel
            {
                Margin = new Thickness(28, 24, 28, 24),
                Spacing = 14,
                MaxWidth = 560,
                HorizontalAlignment = HorizontalAlignment.Left,
            };

            // IsOpen stays true and closing is disabled, so the IsVisible binding on ErrorText
            // alone decides whether the banner shows; it appears whenever the message is non-null.
            var errorBar = new FAInfoBar
            {
                Severity = FAInfoBarSeverity.Error,
                IsClosable = false,
                IsOpen = true,
            };
            panel.Children.Add(errorBar);
            errorBar.Bind(FAInfoBar.MessageProperty, new Binding("ErrorText"));
            errorBar.Bind(Visual.IsVisibleProperty, new Binding("ErrorText") { Converter = ObjectConverters.IsNotNull });

            var card = new Border();
            panel.Children.Add(card);
            card.Classes.Add("card");
            card.Bind(Visual.IsVisibleProperty, new Binding("ShowSetup"));

            var speechSetup = new SpeechSetupView();
            card.Child = speechSetup;
            // The other bindings resolve against the inherited page DataContext, but the
            // speech-setup view gets only the Speech object as its own context.
            speechSetup.Bind(StyledElement.DataContextProperty, new Binding("Speech"));

            var retryButton = new Button();
            panel.Children.Add(retryButton);
            retryButton.Classes.Add("accent");
            retryButton.Bind(ContentControl.ContentProperty, new Binding("RetryText"));
            retryButton.Bind(Button.CommandProperty, new Binding("RetryCommand"));
            // When ShowRetry is false, the button is hidden rather than disabled.
            retryButton.Bind(Visual.IsVisibleProperty, new Binding("ShowRetry"));

            return panel;
        }

        public static Control BuildReviewView() => new ReviewView();

        public static Control BuildChangeTemplateView() => new ChangeTemplateView();

        public static Control BuildReevaluateView() => new ReevaluateView();

        public static Control BuildGlossaryTermView() => new GlossaryTermView();

        public static Control BuildUsageView() => new UsageView();

        public static Control BuildDoneView() => new DoneView();
    }
}
