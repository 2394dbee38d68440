/*
 * Builds, in code rather than markup, the templates that show ServiceRow items in the connectors
 * settings view. A directory row is a button laid out in a four-column grid: logo, name, trimmed
 * description and a state area. Suggestions are horizontal tiles placed in a wrap panel. Each
 * control binds to properties of its ServiceRow data context. The click command is read from the
 * DataContext of the nearest UserControl ancestor and receives the row itself as its parameter,
 * and search results reuse the directory row template.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Bramenex.Client.ViewModels.Settings;

namespace Bramenex.Ui.Views.Settings;

public sealed partial class ConnectorsSettingsView : Avalonia.Controls.UserControl
{
    /// <summary>
    /// The factory ignores both of its arguments, so each realized item gets a fresh control tree
    /// whose bindings resolve against the ServiceRow set as its data context.
    /// </summary>
    public static readonly FuncDataTemplate<ServiceRow> ServiceRowTemplate =
        new FuncDataTemplate<ServiceRow>((_, _) => BuildDirectoryRow());

    private static Control BuildDirectoryRow()
    {
        var button = new Button();
        button.Classes.Add("row");
        // Binding IsEnabled to CanAdd disables rows that cannot be added, which also keeps their
        // command from firing.
        button.Bind(InputElement.IsEnabledProperty, new Binding("CanAdd"));
        button.Bind(ToolTip.TipProperty, new Binding("Description"));
        button.Bind(AutomationProperties.NameProperty, new Binding("ConnectName"));
        // The command belongs to the view model of the enclosing UserControl, not to the row, so
        // the binding walks up the tree and reads ChooseServiceCommand from that ancestor's
        // DataContext.
        button.Bind(Button.CommandProperty, new Binding("DataContext.ChooseServiceCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl),
            },
        });
        // A binding with no path passes the row's own data context, the ServiceRow, as the command
        // parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());

        // With Auto,Auto,*,Auto the logo and name keep their natural widths, the description fills
        // the remaining space and is trimmed with an ellipsis, and the state area stays at the
        // right edge.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto"),
            ColumnSpacing = 8,
        };
        button.Content = grid;

        var logo = new ServiceLogo();
        logo.Bind(ServiceLogo.KeyProperty, new Binding("Logo"));
        // Raw hides the logo from the accessibility tree, since the button's automation name
        // already names the service.
        AutomationProperties.SetAccessibilityView(logo, AccessibilityView.Raw);
        grid.Children.Add(logo);

        var name = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(name, 1);
        name.Classes.Add("text");
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        grid.Children.Add(name);

        var description = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(description, 2);
        description.Classes.Add("explaining");
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        grid.Children.Add(description);

        // A Panel overlays its children in one cell, so the spinner, added text and chevron share
        // column 3, each shown according to Busy, Added or ShowChevron.
        var state = new Panel();
        Grid.SetColumn(state, 3);
        grid.Children.Add(state);

        var progress = new FluentAvalonia.UI.Controls.FAProgressRing
        {
            IsIndeterminate = true,
            Width = 14,
            Height = 14,
        };
        progress.Bind(Visual.IsVisibleProperty, new Binding("Busy"));
        state.Children.Add(progress);

        var status = new TextBlock();
        status.Classes.Add("explaining");
        status.Bind(TextBlock.TextProperty, new Binding("AddedText"));
        status.Bind(Visual.IsVisibleProperty, new Binding("Added"));
        state.Children.Add(status);

        var chevron = new FluentAvalonia.UI.Controls.FASymbolIcon
        {
            Symbol = FluentAvalonia.UI.Controls.FASymbol.ChevronRight,
            FontSize = 12,
        };
        // The resource observable keeps the chevron's color in step with the BramenexText2
        // resource whenever that resource's value changes.
        chevron.Bind(FluentAvalonia.UI.Controls.FAIconElement.ForegroundProperty, chevron.GetResourceObservable("BramenexText2"));
        chevron.Bind(Visual.IsVisibleProperty, new Binding("ShowChevron"));
        state.Children.Add(chevron);

        return button;
    }

    /// <summary>The directory row, shared by the search results.</summary>
    private static IDataTemplate BuildServiceTemplate() => ServiceRowTemplate;

    /// <summary>Suggestions sit as tiles that wrap across the width.</summary>
    private static ITemplate<Panel?> BuildSuggestionsPanel() =>
        new FuncTemplate<Panel?>(() => new WrapPanel());

    /// <summary>
    /// A suggested service as one tile: a click adds it, with a spinner while that runs.
    /// </summary>
    private static IDataTemplate BuildSuggestionTemplate() =>
        new FuncDataTemplate<ServiceRow>((_, _) =>
        {
            var logo = new ServiceLogo();
            logo.Bind(ServiceLogo.KeyProperty, new Binding("Logo"));
            AutomationProperties.SetAccessibilityView(logo, AccessibilityView.Raw);

            var name = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            name.Classes.Add("text");
            name.Bind(TextBlock.TextProperty, new Binding("Name"));

            var progress = new FluentAvalonia.UI.Controls.FAProgressRing { IsIndeterminate = true, Width = 14, Height = 14 };
            progress.Bind(Visual.IsVisibleProperty, new Binding("Busy"));

            // The right and bottom margins keep the tiles apart as the wrap panel lines them up.
            var tile = new Button
            {
                Margin = new Avalonia.Thickness(0, 0, 8, 8),
                Content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 10,
                    Children = { logo, name, progress },
                },
            };
            tile.Classes.Add("tile");
            tile.Bind(AutomationProperties.NameProperty, new Binding("ConnectName"));
            // This uses the same ancestor lookup as the directory row, but it invokes
            // AddSuggestedCommand with the tile's ServiceRow as the parameter.
            tile.Bind(Button.CommandProperty, new Binding("DataContext.AddSuggestedCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl),
                },
            });
            tile.Bind(Button.CommandParameterProperty, new Binding());
            return tile;
        });
}
