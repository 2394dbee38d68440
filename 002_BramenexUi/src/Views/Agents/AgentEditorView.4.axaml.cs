using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace Bramenex.Ui.Views.Agents;

public sealed partial class AgentEditorView : UserControl
{
    /// <summary>
    /// Builds one selectable option: a checkbox whose content is the option's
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
        checkBox.Bind(CheckBox.IsCheckedProperty, new Binding("IsSelected"));
        checkBox.Bind(InputElement.IsEnabledProperty, new Binding("IsAvailable"));
        // The content is a panel, not text, so the accessible name is bound to Name explicitly.
        checkBox.Bind(AutomationProperties.NameProperty, new Binding("Name"));

        var content = new StackPanel
        {
            Spacing = 1,
        };
        checkBox.Content = content;

        var title = new TextBlock();
        title.Classes.Add("text");
        title.Bind(TextBlock.TextProperty, new Binding("Name"));
        content.Children.Add(title);

        var description = new TextBlock();
        description.Classes.Add("explaining");
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        // Hidden when there is no description, so an empty block adds no space below the title.
        description.Bind(Visual.IsVisibleProperty, new Binding("HasDescription"));
        description.MaxLines = 2;
        description.TextTrimming = TextTrimming.CharacterEllipsis;
        content.Children.Add(description);

        return checkBox;
    }
}
