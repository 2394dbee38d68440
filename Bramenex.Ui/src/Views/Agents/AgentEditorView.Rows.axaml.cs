using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Styling;

namespace Bramenex.Ui.Views.Agents;

public sealed partial class AgentEditorView : UserControl
{
    /// <summary>
    /// The editors' shared look (avares://Bramenex.Ui/Styles/EditorStyles.axaml, as the skill
    /// editor loads it).
    /// </summary>
    private static IStyle CreateEditorStyles() => new StyleInclude(new Uri("avares://Bramenex.Ui/"))
    {
        Source = new Uri("avares://Bramenex.Ui/Styles/EditorStyles.axaml"),
    };

    /// <summary>
    /// Connector row: a tick box with a name line and an optional hint line underneath.
    /// </summary>
    private static Control BuildConnectorRow()
    {
        var checkBox = new CheckBox();
        checkBox.Bind(ToggleButton.IsCheckedProperty, ItemBinding("IsOn"));
        // Adds the "blocked" style class only while the bound value is true.
        checkBox.BindClass("blocked", ItemBinding("Locked"), null);
        checkBox.Margin = new Thickness(0d, 2d, 0d, 2d);
        // The content is a panel rather than text, so the accessible name is bound separately.
        checkBox.Bind(AutomationProperties.NameProperty, ItemBinding("SpokenName"));

        var content = new StackPanel { Spacing = 1d };
        checkBox.Content = content;

        var nameText = new TextBlock();
        content.Children.Add(nameText);
        nameText.Classes.Add("text");
        nameText.Bind(TextBlock.TextProperty, ItemBinding("Title"));

        var hintText = new TextBlock();
        content.Children.Add(hintText);
        hintText.Classes.Add("explaining");
        hintText.Bind(TextBlock.TextProperty, ItemBinding("Detail"));
        // A hidden hint takes no layout space.
        hintText.Bind(Visual.IsVisibleProperty, ItemBinding("HasDetail"));

        return checkBox;
    }

    /// <summary>
    /// A chosen skill that no longer exists, with a button on the right that drops it, bound to
    /// the editor's view model.
    /// </summary>
    private static Control BuildSkillNoteRow()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(1d, GridUnitType.Star),
                new ColumnDefinition(GridLength.Auto),
            },
            Margin = new Thickness(0d, 4d, 0d, 4d),
        };

        var warningText = new TextBlock();
        grid.Children.Add(warningText);
        warningText.Classes.Add("warn");
        warningText.FontSize = 14d;
        warningText.VerticalAlignment = VerticalAlignment.Center;
        warningText.Bind(TextBlock.TextProperty, EditorBinding("MissingSkillText"));

        var actionButton = new Button();
        grid.Children.Add(actionButton);
        // Column 1 is Auto-sized, so the button keeps its width and the text gets the rest.
        Grid.SetColumn(actionButton, 1);
        actionButton.Bind(ContentControl.ContentProperty, EditorBinding("RemoveText"));
        actionButton.Bind(Button.CommandProperty, EditorBinding("RemoveMissingCommand"));
        // A pathless binding yields the row's own DataContext, so the command receives the item
        // this row shows.
        actionButton.Bind(Button.CommandParameterProperty, new Binding());
        actionButton.Bind(InputElement.IsEnabledProperty, EditorBinding("Unlocked"));

        return grid;
    }

    /// <summary>
    /// Resolves against the row's own DataContext through property-change notification, so item
    /// edits update the row.
    /// </summary>
    private static Binding ItemBinding(string path) => new(path);

    private static Binding EditorBinding(string path)
    {
        // The path climbs to the nearest UserControl ancestor, the editor, so these bindings reach
        // the editor's view model, not the row's item.
        return new Binding("DataContext." + path)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
        };
    }
}
