/*
 * Builds the visual tree for one agent card and one skill row of the agents page from plain
 * Avalonia and FluentAvalonia controls. Every value is wired through two binding helpers.
 * ItemBinding reads the item the control displays, and PageBinding reaches up to the page view
 * model for shared texts and commands. Command parameters bind to the item itself, so page
 * commands know which agent or skill was acted on. Buttons, menu items and detail rows are always
 * created and show or hide through boolean item flags, so one built tree serves every kind of
 * item.
 */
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
    /// <summary>
    /// Builds a card that holds no data of its own: every value arrives through bindings once its
    /// DataContext is an agent item, and page strings and commands come through PageBinding.
    /// </summary>
    private static Border BuildAgentCard()
    {
        var card = new Border
        {
            Width = 268d,
            MinHeight = 196d,
            Padding = new Thickness(16d, 16d, 16d, 16d),
        };
        card.Classes.Add("card");
        // The accessible name is the agent's name, the same text the card shows as its title.
        card.Bind(AutomationProperties.NameProperty, ItemBinding("Name"));

        var menu = new MenuFlyout();
        // The context flyout opens on a context request such as right-click anywhere on the card,
        // and offers the same edit command as the footer button plus delete.
        card.ContextFlyout = menu;

        var editItem = new MenuItem();
        editItem.Bind(MenuItem.HeaderProperty, PageBinding("EditMoreText"));
        editItem.Bind(MenuItem.CommandProperty, PageBinding("EditAgentCommand"));
        // An empty Binding has no path, so it yields the DataContext itself and the command
        // receives the agent item. Every other command parameter in this document works the same
        // way.
        editItem.Bind(MenuItem.CommandParameterProperty, new Binding());
        menu.Items.Add(editItem);

        var separator = new Separator();
        // Uses the same flag as the delete item so the separator never shows with nothing below
        // it.
        separator.Bind(Visual.IsVisibleProperty, ItemBinding("CanDelete"));
        menu.Items.Add(separator);

        var deleteItem = new MenuItem();
        deleteItem.Bind(MenuItem.HeaderProperty, PageBinding("DeleteMoreText"));
        // Delete is hidden rather than disabled when the agent cannot be deleted.
        deleteItem.Bind(Visual.IsVisibleProperty, ItemBinding("CanDelete"));
        deleteItem.Bind(MenuItem.CommandProperty, PageBinding("DeleteAgentCommand"));
        deleteItem.Bind(MenuItem.CommandParameterProperty, new Binding());
        menu.Items.Add(deleteItem);

        var dock = new DockPanel();
        card.Child = dock;

        // Start chat sits in column 0 by default and edit in column 2, so the empty star column
        // between them pushes the two buttons to opposite edges.
        var footer = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0d, 12d, 0d, 0d),
        };
        // The footer is docked and added before the body; DockPanel gives the remaining space to
        // its last child, so adding the body last makes it fill the area above the footer.
        DockPanel.SetDock(footer, Dock.Bottom);
        dock.Children.Add(footer);

        var startChatButton = new Button();
        startChatButton.Classes.Add("accent");
        startChatButton.Bind(ContentControl.ContentProperty, PageBinding("StartChatText"));
        startChatButton.Bind(Button.CommandProperty, PageBinding("StartChatCommand"));
        startChatButton.Bind(Button.CommandParameterProperty, new Binding());
        footer.Children.Add(startChatButton);

        var editButton = new Button();
        Grid.SetColumn(editButton, 2);
        editButton.Bind(ContentControl.ContentProperty, PageBinding("EditText"));
        editButton.Bind(Button.CommandProperty, PageBinding("EditAgentCommand"));
        editButton.Bind(Button.CommandParameterProperty, new Binding());
        footer.Children.Add(editButton);

        var body = new StackPanel { Spacing = 10d };
        dock.Children.Add(body);

        var tile = new AgentTile();
        tile.Bind(AgentTile.HueProperty, ItemBinding("Hue"));
        tile.Bind(AgentTile.LetterProperty, ItemBinding("Letter"));
        tile.Bind(AgentTile.IsBuiltinProperty, ItemBinding("IsBuiltin"));
        // A fixed 40 side and left alignment keep the tile from stretching across the vertical
        // StackPanel's width.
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
        // The card content is 268 - 2×16 = 236 wide; 180 plus 8 spacing leaves 48 for the team
        // badge.
        title.MaxWidth = 180d;
        header.Children.Add(title);

        var badge = new Border();
        badge.Classes.Add("pill");
        // Shown only for team agents; its tooltip and label are page strings shared by every card.
        badge.Bind(Visual.IsVisibleProperty, ItemBinding("IsTeam"));
        badge.Bind(ToolTip.TipProperty, PageBinding("TeamManagedText"));
        var badgeText = new TextBlock();
        badgeText.Bind(TextBlock.TextProperty, PageBinding("TeamText"));
        badge.Child = badgeText;
        header.Children.Add(badge);

        var description = new TextBlock();
        description.Classes.Add("explaining");
        description.Bind(TextBlock.TextProperty, ItemBinding("Description"));
        // Long descriptions are cut after three lines with an ellipsis instead of growing the card
        // without limit.
        description.MaxLines = 3;
        description.TextTrimming = TextTrimming.CharacterEllipsis;
        description.FontSize = 13d;
        body.Children.Add(description);

        // The WrapPanel moves a detail row to the next line once the 236 content width is used up,
        // and rows whose flag is false are hidden.
        var details = new WrapPanel { ItemSpacing = 12d, LineSpacing = 4d };
        body.Children.Add(details);

        // Only the folder row gets the out TextBlock, so only its text is capped at 120 and
        // trimmed.
        details.Children.Add(BuildDetailRow(FASymbol.Folder, "HasFolder", ItemBinding("FolderName"), out var folderText));
        folderText.MaxWidth = 120d;
        folderText.TextTrimming = TextTrimming.CharacterEllipsis;
        folderText.TextWrapping = TextWrapping.NoWrap;

        // The text comes from the page, but visibility still follows the item's Auto flag.
        details.Children.Add(BuildDetailRow(FASymbol.Permissions, "Auto", PageBinding("AutoText"), out _));
        details.Children.Add(BuildDetailRow(FASymbol.AllApps, "HasConnectors", ItemBinding("ConnectorsText"), out _));
        details.Children.Add(BuildDetailRow(FASymbol.Library, "HasSkills", ItemBinding("SkillsText"), out _));

        return card;
    }

    /// <summary>
    /// Builds one icon-and-text pair whose visibility follows the boolean item property named by
    /// visiblePath, while the text comes from whatever binding the caller passes, item or page. The
    /// text block is handed back through out so the caller can constrain it further, as done for
    /// the folder name.
    /// </summary>
    private static StackPanel BuildDetailRow(FASymbol symbol, string visiblePath, BindingBase textBinding, out TextBlock text)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4d };
        row.Bind(Visual.IsVisibleProperty, ItemBinding(visiblePath));

        var icon = new FASymbolIcon { Symbol = symbol, FontSize = 14d };
        // GetResourceObservable looks the brush up from the icon's place in the tree and pushes
        // new values when the resource changes, so the colour follows the resource instead of
        // being fixed at build time.
        icon.Bind(FAIconElement.ForegroundProperty, icon.GetResourceObservable("BramenexText2"));
        row.Children.Add(icon);

        text = new TextBlock();
        text.Classes.Add("explaining");
        text.Bind(TextBlock.TextProperty, textBinding);
        row.Children.Add(text);

        return row;
    }

    /// <summary>
    /// One skill: title with its team chip, description, conflict and users, the "use on its
    /// own" switch, and the actions that fit an own or a team skill.
    /// </summary>
    private static Border CreateSkillRowView()
    {
        var row = new Border();
        row.Classes.Add("row");
        row.Padding = new Thickness(14d, 10d, 14d, 10d);

        // The columns hold the icon, the text taking the remaining width, the switch and the
        // action buttons. Only the star column gives up width when the row is narrow.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto"), ColumnSpacing = 12d };
        row.Child = grid;

        // Top alignment keeps the icon level with the title line when the lines below wrap.
        var icon = new FASymbolIcon { Symbol = FASymbol.Library, FontSize = 16d, VerticalAlignment = VerticalAlignment.Top };
        grid.Children.Add(icon);

        var text = new StackPanel { Spacing = 2d };
        Grid.SetColumn(text, 1);
        grid.Children.Add(text);

        var titleLine = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8d };
        text.Children.Add(titleLine);
        var title = new TextBlock { FontWeight = FontWeight.Medium };
        title.Classes.Add("text");
        title.Bind(TextBlock.TextProperty, ItemBinding("Title"));
        titleLine.Children.Add(title);
        var team = new Border();
        team.Classes.Add("pill");
        team.Bind(Visual.IsVisibleProperty, ItemBinding("IsTeam"));
        var teamText = new TextBlock();
        teamText.Bind(TextBlock.TextProperty, ItemBinding("TeamText"));
        team.Child = teamText;
        titleLine.Children.Add(team);

        // The description has no visibility flag and always shows; the conflict and users lines
        // appear only when their flags are true.
        text.Children.Add(Line("explaining", "Description", null));
        text.Children.Add(Line("warn", "ConflictText", "HasConflict"));
        text.Children.Add(Line("explaining", "UsedByText", "IsUsed"));

        // One way: the record never changes; the command flips the skill and the list is rebuilt.
        var autoUse = new ToggleSwitch { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(autoUse, 2);
        autoUse.Bind(ToggleSwitch.IsCheckedProperty, new Binding("AutoUse") { Mode = BindingMode.OneWay });
        autoUse.Bind(ToggleSwitch.OnContentProperty, PageBinding("AutoUseText"));
        // On and off get the same text, so the label stays unchanged when the switch flips.
        autoUse.Bind(ToggleSwitch.OffContentProperty, PageBinding("AutoUseText"));
        autoUse.Bind(ToolTip.TipProperty, PageBinding("AutoUseHelp"));
        autoUse.Bind(AutomationProperties.NameProperty, PageBinding("AutoUseText"));
        // ToggleSwitch derives from Button, so Button.CommandProperty applies; the command gets
        // the skill item as its parameter.
        autoUse.Bind(Button.CommandProperty, PageBinding("ToggleSkillOffCommand"));
        autoUse.Bind(Button.CommandParameterProperty, new Binding());
        grid.Children.Add(autoUse);

        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4d, VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(actions, 3);
        grid.Children.Add(actions);
        // An own skill is edited, a team skill is read (and a change proposed) in the same editor.
        actions.Children.Add(SkillButton("EditText", "IsOwn", "EditSkillCommand"));
        // Both buttons run EditSkillCommand with the skill; only their label and the flag that
        // shows them differ.
        actions.Children.Add(SkillButton("ViewText", "IsTeam", "EditSkillCommand"));

        var more = new Button { Content = new FASymbolIcon { Symbol = FASymbol.More, FontSize = 16d } };
        more.Classes.Add("subtle");
        more.Bind(ToolTip.TipProperty, PageBinding("MoreText"));
        more.Bind(AutomationProperties.NameProperty, PageBinding("MoreText"));
        var flyout = new MenuFlyout();
        // Propose reuses EditSkillCommand for team skills, export and delete are for own skills,
        // and the share label comes from the item rather than the page, so it can differ per
        // skill.
        flyout.Items.Add(SkillItem(PageBinding("ProposeText"), "IsTeam", "EditSkillCommand"));
        flyout.Items.Add(SkillItem(PageBinding("ExportText"), "IsOwn", "ExportSkillCommand"));
        flyout.Items.Add(SkillItem(ItemBinding("ShareText"), "CanShare", "ShareSkillCommand"));
        var separator = new Separator();
        // The separator uses the same IsOwn flag as the delete item below it, so it is hidden
        // whenever nothing follows it.
        separator.Bind(Visual.IsVisibleProperty, ItemBinding("IsOwn"));
        flyout.Items.Add(separator);
        flyout.Items.Add(SkillItem(PageBinding("DeleteMoreText"), "IsOwn", "DeleteSkillCommand"));
        more.Flyout = flyout;
        actions.Children.Add(more);

        return row;

        // Builds one wrapping text line capped at two lines with an ellipsis. A null visiblePath
        // adds no visibility binding, so that line always stays visible.
        static TextBlock Line(string style, string path, string? visiblePath)
        {
            var line = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxLines = 2, TextTrimming = TextTrimming.CharacterEllipsis };
            line.Classes.Add(style);
            line.Bind(TextBlock.TextProperty, ItemBinding(path));
            if (visiblePath != null) line.Bind(Visual.IsVisibleProperty, ItemBinding(visiblePath));
            return line;
        }

        // Uses the page text as the label and an item flag for visibility, and runs a page command
        // with the skill item as its parameter.
        static Button SkillButton(string textPath, string visiblePath, string commandPath)
        {
            var button = new Button();
            button.Bind(ContentControl.ContentProperty, PageBinding(textPath));
            button.Bind(Visual.IsVisibleProperty, ItemBinding(visiblePath));
            button.Bind(Button.CommandProperty, PageBinding(commandPath));
            button.Bind(Button.CommandParameterProperty, new Binding());
            return button;
        }

        // The menu counterpart of SkillButton takes a ready header binding, so a header can come
        // from the item as well as from the page.
        static MenuItem SkillItem(BindingBase header, string visiblePath, string commandPath)
        {
            var item = new MenuItem();
            item.Bind(MenuItem.HeaderProperty, header);
            item.Bind(Visual.IsVisibleProperty, ItemBinding(visiblePath));
            item.Bind(MenuItem.CommandProperty, PageBinding(commandPath));
            item.Bind(MenuItem.CommandParameterProperty, new Binding());
            return item;
        }
    }

    /// <summary>
    /// A plain path resolves against the control's inherited DataContext, the agent or skill the
    /// card or row displays.
    /// </summary>
    private static Binding ItemBinding(string path) => new(path);

    /// <summary>
    /// Resolves against the DataContext of the nearest UserControl ancestor, so page-level texts
    /// and commands come from the page view model rather than from the agent item. The logical
    /// tree reaches the page from inside a menu's popup too.
    /// </summary>
    private static Binding PageBinding(string path) => new("DataContext." + path)
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl), Tree = TreeType.Logical },
    };
}
