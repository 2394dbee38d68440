using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace Bramenex.Ui.Views.Chats;

public sealed partial class ConversationView : UserControl
{
    /// <summary>Builds one message row: the message body, shown either as
    /// plain selectable text or as markdown blocks, followed by a small
    /// caption line.</summary>
    private static StackPanel BuildMessageRow()
    {
        var panel = new StackPanel { Spacing = 6 };

        // Both bodies share one Panel cell and overlap; IsPlainText and IsMarkdown decide which
        // one shows, and if both are false only the caption remains.
        var body = new Panel();
        body.Children.Add(new SelectableTextBlock
        {
            Classes = { "message" },
            [!TextBlock.TextProperty] = new Binding("Text"),
            [!IsVisibleProperty] = new Binding("IsPlainText"),
        });
        body.Children.Add(new MarkdownView
        {
            [!MarkdownView.BlocksProperty] = new Binding("Blocks"),
            [!MarkdownView.CiteCommandProperty] = new Binding("CiteCommand"),
            [!IsVisibleProperty] = new Binding("IsMarkdown"),
        });
        panel.Children.Add(body);

        panel.Children.Add(new SelectableTextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Caption"),
            [!IsVisibleProperty] = new Binding("HasCaption"),
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            [!TextBlock.ForegroundProperty] =
                new DynamicResourceExtension("BramenexText2"),
            [!AutomationProperties.NameProperty] =
                new Binding("CaptionAccessibleName"),
        });
        return panel;
    }
}
