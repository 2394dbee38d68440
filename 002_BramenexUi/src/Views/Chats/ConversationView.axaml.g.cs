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
        private partial class ToolCallTemplates
        {
            public static Control BuildItemsPanel()
            {
                var panel = new StackPanel();
                panel.SetValue(StackPanel.SpacingProperty, 6d, BindingPriority.Template);
                return panel;
            }

            public static Control BuildToolCallItem()
            {
                var panel = new StackPanel();
                panel.Spacing = 2d;

                var summary = new SelectableTextBlock();
                panel.Children.Add(summary);
                summary.Classes.Add("thought");
                summary.Bind(TextBlock.TextProperty, new Binding("Summary"));
                summary.Bind(TextBlock.MaxLinesProperty, new Binding("MaxLines"));

                var toggle = new HyperlinkButton();
                panel.Children.Add(toggle);
                toggle.Classes.Add("link");
                toggle.Bind(ContentControl.ContentProperty, new Binding("ExpandOrCollapseLabel"));
                toggle.Bind(Button.CommandProperty, new Binding("ToggleExpandedCommand"));
                toggle.Bind(Visual.IsVisibleProperty, new Binding("CanExpand"));
                toggle.FontSize = 12.5;

                return panel;
            }
        }
    }
}
