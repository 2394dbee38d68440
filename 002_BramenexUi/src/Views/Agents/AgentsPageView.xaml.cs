using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Agents;

public sealed partial class AgentsPageView : UserControl
{
    private static Border BuildAgentCard()
    {
        var card = new Border
        {
            Width = 268d,
            MinHeight = 196d,
            Padding = new Thickness(16d, 16d, 16d, 16d),
        };
        card.Classes.Add("card");
        // Gives the card the agent's name for screen readers.
        card.Bind(AutomationProperties.NameProperty, ItemBinding("Name"));

        var menu = new ContextMenu();
        card.ContextMenu = menu;

        var createItem = new MenuItem();
        createItem.Bind(MenuItem.HeaderProperty, PageBinding("CreateAgentText"));
        createItem.Bind(MenuItem.CommandProperty, PageBinding("CreateAgentCommand"));
        // Passes the agent item itself as the parameter, as on the buttons.
        createItem.Bind(MenuItem.CommandParameterProperty, new Binding());
        menu.Items.Add(createItem);

        var reloadItem = new MenuItem();
        reloadItem.Bind(MenuItem.HeaderProperty, PageBinding("ReloadRegistryMenuText"));
        reloadItem.Bind(MenuItem.CommandProperty, PageBinding("ReloadRegistryCommand"));
        reloadItem.Bind(MenuItem.CommandParameterProperty, new Binding());
        menu.Items.Add(reloadItem);

        var separator = new Separator();
        // Uses the same flag as the folder item so the separator never shows with nothing below
        // it.
        separator.Bind(Visual.IsVisibleProperty, ItemBinding("HasFolder"));
        menu.Items.Add(separator);

        var folderItem = new MenuItem();
        folderItem.Bind(MenuItem.HeaderProperty, PageBinding("OpenAgentFolderText"));
        folderItem.Bind(Visual.IsVisibleProperty, ItemBinding("HasFolder"));
        folderItem.Bind(MenuItem.CommandProperty, PageBinding("OpenAgentFolderCommand"));
        folderItem.Bind(MenuItem.CommandParameterProperty, new Binding());
        menu.Items.Add(folderItem);

        var dock = new DockPanel();
        card.Child = dock;

        var footer = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0d, 12d, 0d, 0d),
        };
        DockPanel.SetDock(footer, Dock.Bottom);
        // Added before the body: the DockPanel lets its last child fill the remaining space, so
        // the body must come last and the footer stays docked at the bottom.
        dock.Children.Add(footer);

        var createButton = new Button();
        createButton.Classes.Add("accent");
        createButton.Bind(ContentControl.ContentProperty, PageBinding("CreateAgentText"));
        createButton.Bind(Button.CommandProperty, PageBinding("CreateAgentCommand"));
        // An empty binding passes the card's own DataContext, the agent item, so the command acts
        // on this agent.
        createButton.Bind(Button.CommandParameterProperty, new Binding());
        footer.Children.Add(createButton);

        var reloadButton = new Button();
        // Column 2 sits after the star column, which pushes this button to the right edge.
        Grid.SetColumn(reloadButton, 2);
        reloadButton.Bind(ContentControl.ContentProperty, PageBinding("ReloadRegistryText"));
        reloadButton.Bind(Button.CommandProperty, PageBinding("ReloadRegistryCommand"));
        reloadButton.Bind(Button.CommandParameterProperty, new Binding());
        footer.Children.Add(reloadButton);

        var body = new StackPanel { Spacing = 10d };
        dock.Children.Add(body);

        var tile = new AgentTile();
        tile.Bind(AgentTile.HueProperty, ItemBinding("Hue"));
        tile.Bind(AgentTile.LetterProperty, ItemBinding("Letter"));
        tile.Bind(AgentTile.IsBuiltinProperty, ItemBinding("IsBuiltin"));
        tile.Side = 40d;
        tile.HorizontalAlignment = HorizontalAlignment.Left;
        body.Children.Add(tile);

        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8d };
        body.Children.Add(header);

        var title = new TextBlock();
        title.Classes.Add("heading");
        title.Bind(TextBlock.TextProperty, ItemBinding("Name"));
        title.TextWrapping = TextWrapping.NoWrap;
        title.TextTrimming = TextTrimming.CharacterEllipsis;
        // The card content is 268 - 2×16 = 236 wide; 180 plus 8 spacing leaves 48 for the default
        // badge.
        title.MaxWidth = 180d;
        header.Children.Add(title);

        var badge = new Border();
        badge.Classes.Add("pill");
        badge.Bind(Visual.IsVisibleProperty, ItemBinding("IsDefault"));
        badge.Bind(ToolTip.TipProperty, PageBinding("DefaultAgentToolTip"));
        var badgeText = new TextBlock();
        badgeText.Bind(TextBlock.TextProperty, PageBinding("DefaultBadgeText"));
        badge.Child = badgeText;
        header.Children.Add(badge);

        var description = new TextBlock();
        description.Classes.Add("explaining");
        description.Bind(TextBlock.TextProperty, ItemBinding("Description"));
        description.MaxLines = 3;
        description.TextTrimming = TextTrimming.CharacterEllipsis;
        description.FontSize = 13d;
        body.Children.Add(description);

        var details = new WrapPanel { ItemSpacing = 12d, LineSpacing = 4d };
        body.Children.Add(details);

        // Only the model row gets the out TextBlock, so only its text is capped at 120 and
        // trimmed.
        details.Children.Add(BuildDetailRow(Symbol.Folder, "HasModelReference", ItemBinding("ModelReference"), out var modelText));
        modelText.MaxWidth = 120d;
        modelText.TextTrimming = TextTrimming.CharacterEllipsis;
        modelText.TextWrapping = TextWrapping.NoWrap;

        // The text comes from the page, but visibility still follows the item's HasPinnedModel
        // flag.
        details.Children.Add(BuildDetailRow(Symbol.Permissions, "HasPinnedModel", PageBinding("PinnedModelText"), out _));
        details.Children.Add(BuildDetailRow(Symbol.AllApps, "HasLauncher", ItemBinding("Launcher"), out _));
        details.Children.Add(BuildDetailRow(Symbol.Library, "HasSkills", ItemBinding("SkillsSummary"), out _));

        return card;
    }

    private static StackPanel BuildDetailRow(Symbol symbol, string visiblePath, IBinding textBinding, out TextBlock text)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4d };
        // Each row is hidden when its item flag is false.
        row.Bind(Visual.IsVisibleProperty, ItemBinding(visiblePath));

        var icon = new SymbolIcon { Symbol = symbol, FontSize = 14d };
        // Binds through a resource observable so the colour follows theme changes.
        icon.Bind(FAIconElement.ForegroundProperty, icon.GetResourceObservable("BramenexText2"));
        row.Children.Add(icon);

        text = new TextBlock();
        text.Classes.Add("explaining");
        text.Bind(TextBlock.TextProperty, textBinding);
        row.Children.Add(text);

        return row;
    }

    private static Binding ItemBinding(string path) => new(path);

    /// <summary>
    /// Resolves against the DataContext of the nearest UserControl ancestor, so page-level texts
    /// and commands come from the page view model rather than from the agent item.
    /// </summary>
    private static Binding PageBinding(string path) => new("DataContext." + path)
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
    };
}
