using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace Bramenex.Ui.Views.Chats;

public sealed partial class ConversationView : UserControl
{
    /// <summary>Builds one answer row: the answer, shown as plain selectable
    /// text while it streams in and as markdown blocks once settled, followed
    /// by a small usage line.</summary>
    private static StackPanel BuildMessageRow()
    {
        var panel = new StackPanel { Spacing = 6 };

        // Both bodies share one Panel cell and overlap; Streaming and Settled decide which one
        // shows.
        var body = new Panel();
        body.Children.Add(new SelectableTextBlock
        {
            Classes = { "message" },
            [!TextBlock.TextProperty] = new Binding("Text"),
            [!IsVisibleProperty] = new Binding("Streaming"),
        });
        body.Children.Add(new MarkdownView
        {
            [!MarkdownView.BlocksProperty] = new Binding("Blocks"),
            [!MarkdownView.CiteCommandProperty] = new Binding("CiteCommand"),
            [!IsVisibleProperty] = new Binding("Settled"),
        });
        panel.Children.Add(body);

        panel.Children.Add(new SelectableTextBlock
        {
            [!TextBlock.TextProperty] = new Binding("UsageLine"),
            [!IsVisibleProperty] = new Binding("ShowUsage"),
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            [!TextBlock.ForegroundProperty] =
                new DynamicResourceExtension("BramenexQuiet"),
            [!AutomationProperties.NameProperty] =
                new Binding("UsageName"),
        });
        return panel;
    }
}
