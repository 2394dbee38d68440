/*
 * Builds in code the button that shows one sent attachment in the transcript, taking every value
 * from bindings resolved by property name against the button's data context. The button holds one
 * Panel with a picture border and a chip border, each shown or hidden by its own flag binding; a
 * Panel lays its children over one another, so those flags decide what the user sees.
 */
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Chats;

/// <summary>
/// Conversation transcript.
/// </summary>
public sealed partial class ConversationView : UserControl
{
    /// <summary>
    /// Builds the item for a sent file: a picture preview or a file chip inside a button.
    /// </summary>
    private static Button BuildSentAttachment()
    {
        var button = new Button();
        button.Classes.Add("sent");
        button.Bind(Button.CommandProperty, new Binding("ShowCommand"));
        button.Bind(ToolTip.TipProperty, new Binding("Help"));
        button.Bind(AutomationProperties.NameProperty, new Binding("AccessibleName"));

        var panel = new Panel();
        button.Content = panel;

        var picture = new Border();
        picture.Classes.Add("picture");
        picture.Bind(IsVisibleProperty, new Binding("HasThumbnail"));
        panel.Children.Add(picture);

        // Uniform keeps the aspect ratio, and DownOnly shrinks large images to fit 220 by 160
        // without enlarging small ones; a 440 by 160 picture shows at 220 by 80.
        var image = new FilePicture
        {
            MaxWidth = 220,
            MaxHeight = 160,
            Stretch = Stretch.Uniform,
            StretchDirection = StretchDirection.DownOnly,
        };
        image.Bind(FilePicture.PathProperty, new Binding("ThumbnailPath"));
        picture.Child = image;

        var chip = new Border();
        chip.Classes.Add("chip");
        chip.Bind(IsVisibleProperty, new Binding("IsChip"));
        panel.Children.Add(chip);

        var row = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
        };
        chip.Child = row;

        var icon = new FASymbolIcon { FontSize = 13 };
        // The converter maps the bound Symbol value before it reaches SymbolProperty.
        icon.Bind(FASymbolIcon.SymbolProperty, new Binding("Symbol") { Converter = FileConverters.Symbol });
        row.Children.Add(icon);

        var name = new TextBlock();
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        row.Children.Add(name);

        return button;
    }
}
