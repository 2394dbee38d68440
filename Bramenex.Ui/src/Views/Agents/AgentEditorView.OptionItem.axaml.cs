using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;

namespace Bramenex.Ui.Views.Agents;

public sealed partial class AgentEditorView : UserControl
{
    /// <summary>
    /// Builds one selectable option (a skill row): a checkbox whose content is the option's
    /// title and, when present, a short description trimmed to two lines.
    /// </summary>
    internal static Control BuildOptionItem()
    {
        var checkBox = new CheckBox
        {
            Margin = new Thickness(0, 3, 0, 3),
        };
        // Bindings have no source, so they resolve against the item's DataContext, which must
        // expose these property names.
        checkBox.Bind(CheckBox.IsCheckedProperty, new Binding("IsOn"));
        checkBox.Bind(InputElement.IsEnabledProperty, new Binding("IsEnabled"));
        // The content is a panel, not text, so the accessible name is bound to SpokenName explicitly.
        checkBox.Bind(AutomationProperties.NameProperty, new Binding("SpokenName"));

        var content = new StackPanel
        {
            Spacing = 1,
        };
        checkBox.Content = content;

        var title = new TextBlock();
        title.Classes.Add("text");
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        content.Children.Add(title);

        var description = new TextBlock();
        description.Classes.Add("explaining");
        description.Bind(TextBlock.TextProperty, new Binding("Detail"));
        // Hidden when there is no description, so an empty block adds no space below the title.
        description.Bind(Visual.IsVisibleProperty, new Binding("HasDetail"));
        description.MaxLines = 2;
        description.TextTrimming = TextTrimming.CharacterEllipsis;
        content.Children.Add(description);

        return checkBox;
    }
}
