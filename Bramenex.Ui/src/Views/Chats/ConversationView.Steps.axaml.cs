using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;

namespace Bramenex.Ui.Views.Chats
{
    /// <summary>
    /// ConversationView
    /// </summary>
    public sealed partial class ConversationView :
        global::Avalonia.Controls.UserControl
    {
            // The open steps: thoughts and step lines one under the other.
            private static Panel BuildStepsItemsPanel()
            {
                var panel = new StackPanel();
                panel.SetValue(StackPanel.SpacingProperty, 6d, BindingPriority.Template);
                return panel;
            }

            // A thought between the steps, folded to a few lines when long.
            private static Control BuildThinkingNote()
            {
                var panel = new StackPanel();
                panel.Spacing = 2d;

                var summary = new SelectableTextBlock();
                panel.Children.Add(summary);
                summary.Classes.Add("thought");
                summary.TextWrapping = Avalonia.Media.TextWrapping.Wrap;
                summary.Bind(TextBlock.TextProperty, new Binding("Text"));
                summary.Bind(TextBlock.MaxLinesProperty, new Binding("MaxLines"));

                var toggle = new HyperlinkButton();
                panel.Children.Add(toggle);
                toggle.Classes.Add("link");
                toggle.Bind(ContentControl.ContentProperty, new Binding("ToggleText"));
                toggle.Bind(Button.CommandProperty, new Binding("ToggleCommand"));
                toggle.Bind(Visual.IsVisibleProperty, new Binding("ShowToggle"));
                toggle.FontSize = 12.5;

                return panel;
            }
    }
}
