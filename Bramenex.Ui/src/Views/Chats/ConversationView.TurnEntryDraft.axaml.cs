/*
 * Builds the visual tree for one conversation turn. It has a status row with an icon, the turn's
 * description and a file link, then an error line, then a completion card with a heading, an
 * explanation and two action buttons. All bindings use relative paths against the inherited data
 * context. Paths starting with "Turn." read the turn, while the command and action-text paths read
 * the context object itself. The link, error and card are shown or hidden by Turn.CanOpenFile,
 * Turn.HasError and Turn.HasCompleted, so several can be visible at once.
 */
using System;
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
    private partial class XamlClosure_9
    {
        /// <summary>
        /// Each call creates a fresh tree and returns its root panel. Children are added in order,
        /// which fixes their top-to-bottom and left-to-right placement.
        /// </summary>
        public static object Build_11(IServiceProvider serviceProvider)
        {
            var root = new StackPanel { Spacing = 8.0 };

            var header = new WrapPanel { Orientation = Orientation.Horizontal };
            root.Children.Add(header);

            var status = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8.0 };
            // The whole status row's opacity comes from Turn.IsWorking through ChatConverters.Dim,
            // so the icon and description change together.
            status.Bind(Visual.OpacityProperty, new Binding("Turn.IsWorking") { Converter = ChatConverters.Dim });
            header.Children.Add(status);

            var icon = new SymbolIcon
            {
                Symbol = Symbol.CompassNW,
                FontSize = 13.0,
                VerticalAlignment = VerticalAlignment.Center
            };
            // A dynamic resource is looked up again whenever the resource changes, so the icon
            // follows theme switches instead of keeping its first colour.
            icon.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("BramenexAccent"));
            status.Children.Add(icon);

            var description = new SelectableTextBlock { VerticalAlignment = VerticalAlignment.Center };
            description.Classes.Add("quiet");
            // Turn.Description is also bound inside the card, so a completed turn shows the same
            // text twice.
            description.Bind(TextBlock.TextProperty, new Binding("Turn.Description"));
            status.Children.Add(description);

            var fileLink = new HyperlinkButton
            {
                FontSize = 12.5,
                Margin = new Thickness(12.0, 0.0, 0.0, 0.0),
                VerticalAlignment = VerticalAlignment.Center
            };
            fileLink.Classes.Add("link");
            fileLink.Bind(ContentControl.ContentProperty, new Binding("Turn.FileName"));
            // The command path has no "Turn." prefix, so it resolves on the context object, not on
            // the turn.
            fileLink.Bind(Button.CommandProperty, new Binding("OpenQueryInSystemCommand"));
            fileLink.Bind(Visual.IsVisibleProperty, new Binding("Turn.CanOpenFile"));
            // The accessible name mirrors the visible content, so assistive tools announce the
            // file name.
            fileLink.Bind(AutomationProperties.NameProperty, new Binding("Turn.FileName"));
            header.Children.Add(fileLink);

            var error = new TextBlock
            {
                Margin = new Thickness(22.0, 0.0, 0.0, 0.0),
                TextWrapping = TextWrapping.Wrap
            };
            error.Classes.Add("explaining");
            error.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("BramenexDanger"));
            error.Bind(TextBlock.TextProperty, new Binding("Turn.Error"));
            error.Bind(Visual.IsVisibleProperty, new Binding("Turn.HasError"));
            root.Children.Add(error);

            // MaxWidth of 620 and left alignment stop the card stretching across wide windows.
            var card = new Border
            {
                MaxWidth = 620.0,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            card.Classes.Add("card");
            card.Bind(Visual.IsVisibleProperty, new Binding("Turn.HasCompleted"));
            root.Children.Add(card);

            var cardContent = new StackPanel { Spacing = 6.0 };
            card.Child = cardContent;

            var heading = new TextBlock { TextWrapping = TextWrapping.Wrap };
            heading.Classes.Add("heading");
            heading.Bind(TextBlock.TextProperty, new Binding("Turn.Heading"));
            cardContent.Children.Add(heading);

            var explanation = new TextBlock { TextWrapping = TextWrapping.Wrap };
            explanation.Classes.Add("explaining");
            explanation.Bind(TextBlock.TextProperty, new Binding("Turn.Description"));
            cardContent.Children.Add(explanation);

            // Because the primary button is added after the secondary one in a right-aligned row,
            // it ends up rightmost.
            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8.0,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0.0, 6.0, 0.0, 0.0)
            };
            cardContent.Children.Add(actions);

            var secondary = new Button();
            // Button text and commands bind to the context object, so every turn's card shows the
            // same two actions.
            secondary.Bind(ContentControl.ContentProperty, new Binding("SecondaryActionText"));
            secondary.Bind(Button.CommandProperty, new Binding("SecondaryActionCommand"));
            actions.Children.Add(secondary);

            var primary = new Button();
            primary.Classes.Add("accent");
            primary.Bind(ContentControl.ContentProperty, new Binding("PrimaryActionText"));
            primary.Bind(Button.CommandProperty, new Binding("PrimaryActionCommand"));
            actions.Children.Add(primary);

            return root;
        }
    }
}
