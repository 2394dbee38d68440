/*
 * Builds each connector row in code rather than markup, and exposes it through two static
 * templates: a per-item data template and a wrapping items panel. Every row is a two-column grid
 * with a name, badge and explanation on the left and a provider dropdown on the right. All of
 * these bind by property name to the row's data context.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace Bramenex.Ui.Views.Settings;

/// <summary>
/// Settings page listing the connectors, each with a provider dropdown
/// and a status line.
/// </summary>
public sealed partial class ConnectorsSettingsView : UserControl
{
    /// <summary>One connector row: name, warning badge, explanation and the provider picker.</summary>
    internal static readonly IDataTemplate ConnectorRowTemplate =
        new FuncDataTemplate<object>((_, _) => BuildConnectorRow());

    /// <summary>Rows wrap across the available width.</summary>
    internal static readonly ITemplate<Panel?> ConnectorRowsPanel =
        new FuncTemplate<Panel?>(() => new WrapPanel());

    public ConnectorsSettingsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The controls hold no item reference; each binding resolves against whatever DataContext the
    /// items control assigns to the returned row.
    /// </summary>
    private static Control BuildConnectorRow()
    {
        var nameText = new TextBlock();
        nameText.Classes.Add("mono");
        nameText[!TextBlock.TextProperty] = new Binding("DisplayName");

        var badgeText = new TextBlock();
        badgeText[!TextBlock.TextProperty] = new Binding("BadgeText");
        // A dynamic resource keeps the badge colour tracking the current resource value instead of
        // fixing it at build time.
        badgeText[!TextBlock.ForegroundProperty] = new DynamicResourceExtension("BramenexWarn");

        var badge = new Border { Child = badgeText };
        badge.Classes.Add("badge");
        badge[!Visual.IsVisibleProperty] = new Binding("HasBadge");
        badge[!ToolTip.TipProperty] = new Binding("BadgeTooltip");

        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        header.Children.Add(nameText);
        header.Children.Add(badge);

        // Two lines with an ellipsis cap the row height however long the explanation text is.
        var explanation = new TextBlock { MaxLines = 2, TextTrimming = TextTrimming.CharacterEllipsis };
        explanation.Classes.Add("explaining");
        explanation[!TextBlock.TextProperty] = new Binding("Explanation");
        explanation[!Visual.IsVisibleProperty] = new Binding("HasExplanation");

        var details = new StackPanel { Spacing = 2 };
        details.Children.Add(header);
        details.Children.Add(explanation);

        var picker = new ComboBox { MinWidth = 150, VerticalAlignment = VerticalAlignment.Top };
        // Column 1 is the Auto column, so the picker keeps its own width and the details, left in
        // column 0, take the rest.
        Grid.SetColumn(picker, 1);
        picker[!ItemsControl.ItemsSourceProperty] = new Binding("Options");
        picker[!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedOption");
        picker[!InputElement.IsEnabledProperty] = new Binding("CanChange");
        // The dropdown has no visible label, so the connector name serves as its accessible name.
        picker[!AutomationProperties.NameProperty] = new Binding("DisplayName");

        // "*,Auto" sizes the right column to the picker (at least 150) and gives the remaining
        // width to column 0.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 12,
            Margin = new Thickness(0, 3, 0, 3),
        };
        row.Children.Add(details);
        row.Children.Add(picker);
        return row;
    }
}
