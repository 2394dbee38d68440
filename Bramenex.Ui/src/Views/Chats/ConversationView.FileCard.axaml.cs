/*
 * Builds one file-message card in code and returns a fresh tree on each call, with no state kept
 * between calls. Every binding is a path on the inherited DataContext, so one card template serves
 * whichever file item it is placed under. A Border holds a WrapPanel with two parts: a clickable
 * body showing an icon with name, size line and optional note, and an action row with Open and
 * Show-in-folder buttons.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Chats;

public sealed partial class ConversationView : UserControl
{
    // ----------------------------------------------------------------
    // FILE MESSAGE CARD
    // ----------------------------------------------------------------

    private static Border CreateFileMessageCard()
    {
        var border = new Border();
        border.Classes.Add("fileCard");
        // The "shown" and "gone" classes follow the bound Shown and Gone values, so styles keyed
        // on them can restyle the card as the item's state changes.
        border.BindClass("shown", new Binding("Shown"), null);
        border.BindClass("gone", new Binding("Gone"), null);
        border.MaxWidth = 620;

        // A WrapPanel lets the action row drop below the body when the card, capped at 620 wide,
        // has no room for both side by side.
        var wrap = new WrapPanel
        {
            Orientation = Orientation.Horizontal
        };
        border.Child = wrap;

        var button = new Button();
        button.Classes.Add("fileCardBody");
        button.Bind(Button.CommandProperty, new Binding("ShowCommand"));
        button.Bind(ToolTip.TipProperty, new Binding("Help"));
        button.Bind(AutomationProperties.NameProperty, new Binding("AccessibleName"));
        // The hint says what pressing the card does.
        button.Bind(AutomationProperties.HelpTextProperty, new Binding("Hint"));

        var fileStack = new Grid();
        // The Auto column keeps the icon at its natural width, and the star column gives the text
        // all the remaining width.
        fileStack.ColumnDefinitions = new ColumnDefinitions
        {
            new() { Width = GridLength.Auto },
            new() { Width = new GridLength(1, GridUnitType.Star) }
        };
        fileStack.ColumnSpacing = 12;

        var icon = new FASymbolIcon();
        icon.Bind(FASymbolIcon.SymbolProperty, new Binding("Symbol")
        {
            Converter = FileConverters.Symbol
        });
        icon.FontSize = 24;
        // A dynamic resource reference lets the icon colour update when that resource changes,
        // which a one-time lookup would not.
        icon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("BramenexQuiet"));
        icon.VerticalAlignment = VerticalAlignment.Center;

        var textStack = new StackPanel
        {
            [Grid.ColumnProperty] = 1,
            Spacing = 2
        };

        var nameText = new TextBlock();
        nameText.Classes.Add("fileName");
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));

        var sizeText = new TextBlock();
        sizeText.Classes.Add("explaining");
        sizeText.Bind(TextBlock.TextProperty, new Binding("Line"));
        // The size line stays on one line and ends in an ellipsis when too long, while the note
        // below wraps instead.
        sizeText.TextWrapping = TextWrapping.NoWrap;
        sizeText.TextTrimming = TextTrimming.CharacterEllipsis;

        var explainingText = new TextBlock();
        explainingText.Classes.Add("explaining");
        explainingText.Bind(TextBlock.TextProperty, new Binding("Note"));
        // When HasNote is false the note is hidden and takes no space in the stack.
        explainingText.Bind(IsVisibleProperty, new Binding("HasNote"));
        explainingText.TextWrapping = TextWrapping.Wrap;
        // Capping the note at 420 makes it wrap well before the card's own 620 limit.
        explainingText.MaxWidth = 420;

        textStack.Children.Add(nameText);
        textStack.Children.Add(sizeText);
        textStack.Children.Add(explainingText);

        fileStack.Children.Add(icon);
        fileStack.Children.Add(textStack);

        button.Content = fileStack;

        var actionRow = new StackPanel();
        actionRow.Orientation = Orientation.Horizontal;
        actionRow.Spacing = 2;
        actionRow.VerticalAlignment = VerticalAlignment.Center;
        // The row and each button have separate visibility bindings, so with There true but
        // CanOpen and CanShowInFolder false the row shows empty.
        actionRow.Bind(IsVisibleProperty, new Binding("There"));

        var openButton = new Button();
        openButton.Classes.Add("quiet");
        openButton.Bind(ContentControl.ContentProperty, new Binding("OpenText"));
        openButton.Bind(Button.CommandProperty, new Binding("OpenCommand"));
        openButton.Bind(IsVisibleProperty, new Binding("CanOpen"));

        var showInFolderButton = new Button();
        showInFolderButton.Classes.Add("quiet");
        showInFolderButton.Bind(ContentControl.ContentProperty, new Binding("ShowInFolderText"));
        showInFolderButton.Bind(Button.CommandProperty, new Binding("ShowInFolderCommand"));
        showInFolderButton.Bind(IsVisibleProperty, new Binding("CanShowInFolder"));

        actionRow.Children.Add(openButton);
        actionRow.Children.Add(showInFolderButton);

        // The body goes first, so the actions sit to its right or wrap beneath it.
        wrap.Children.Add(button);
        wrap.Children.Add(actionRow);

        return border;
    }
}
