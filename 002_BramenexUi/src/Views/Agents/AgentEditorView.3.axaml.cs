using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using CompiledAvaloniaXaml;
using Bramenex.Client.ViewModels.Agents;

namespace Bramenex.Ui.Views.Agents;

public sealed partial class AgentEditorView : UserControl
{
    /// <summary>
    /// Tick-box row with a name line and an optional hint line underneath.
    /// </summary>
    private static Control BuildOptionRow()
    {
        var checkBox = new CheckBox();
        checkBox.Bind(ToggleButton.IsCheckedProperty, ItemBinding(XamlIlHelpers.cbc()));
        // Adds the "blocked" style class only while the bound value is true.
        checkBox.BindClass("blocked", ItemBinding(XamlIlHelpers.cbf()), null);
        checkBox.Margin = new Thickness(0d, 2d, 0d, 2d);
        // The content is a panel rather than text, so the accessible name is bound separately.
        checkBox.Bind(AutomationProperties.NameProperty, ItemBinding(XamlIlHelpers.cbh()));

        var content = new StackPanel { Spacing = 1d };
        checkBox.Content = content;

        var nameText = new TextBlock();
        content.Children.Add(nameText);
        nameText.Classes.Add("text");
        nameText.Bind(TextBlock.TextProperty, ItemBinding(XamlIlHelpers.cbj()));

        var hintText = new TextBlock();
        content.Children.Add(hintText);
        hintText.Classes.Add("explaining");
        hintText.Bind(TextBlock.TextProperty, ItemBinding(XamlIlHelpers.cbl()));
        // A hidden hint takes no layout space.
        hintText.Bind(Visual.IsVisibleProperty, ItemBinding(XamlIlHelpers.cbn()));

        return checkBox;
    }

    /// <summary>
    /// Warning line with an action button on the right, bound to the editor's view model.
    /// </summary>
    private static Control BuildWarningRow()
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
        warningText.Bind(TextBlock.TextProperty, EditorBinding(XamlIlHelpers.cbv()));

        var actionButton = new Button();
        grid.Children.Add(actionButton);
        // Column 1 is Auto-sized, so the button keeps its width and the text gets the rest.
        Grid.SetColumn(actionButton, 1);
        actionButton.Bind(ContentControl.ContentProperty, EditorBinding(XamlIlHelpers.cbx()));
        actionButton.Bind(Button.CommandProperty, EditorBinding(XamlIlHelpers.cbz()));
        // A pathless binding yields the row's own DataContext, so the command receives the item
        // this row shows.
        actionButton.Bind(Button.CommandParameterProperty, new CompiledBindingExtension());
        actionButton.Bind(InputElement.IsEnabledProperty, EditorBinding(XamlIlHelpers.byt()));

        return grid;
    }

    /// <summary>
    /// Resolves against the row's own DataContext through property-change notification, so item
    /// edits update the row.
    /// </summary>
    private static IBinding ItemBinding(IPropertyInfo property)
    {
        return new CompiledBindingExtension(
            new CompiledBindingPathBuilder(1)
                .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
    }

    private static IBinding EditorBinding(IPropertyInfo property)
    {
        // The path climbs to the nearest UserControl ancestor and casts its DataContext to
        // AgentEditorViewModel, so these bindings reach the editor, not the row's item. If that
        // DataContext is another type, the binding gives no value.
        return new CompiledBindingExtension(
            new CompiledBindingPathBuilder(1)
                .Ancestor(typeof(UserControl), 0)
                .Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                .TypeCast<AgentEditorViewModel>()
                .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
    }
}
