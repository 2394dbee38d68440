/*
 * Defines two data templates in code for item lists, along with the constructor that loads the
 * control's markup. ActionTemplate turns each item into a stretched button that runs OpenCommand
 * with the item as its parameter. EntryTemplate lays out a header row (name, active badge,
 * version) above an optional description. Both use ViewModelBinding to reach the nearest
 * UserControl ancestor's DataContext, because inside a template the DataContext is the item
 * itself.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace Bramenex.Ui.Views.Settings
{
    public sealed partial class WelcomeView : UserControl
    {
        public WelcomeView()
        {
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Prefixes the path with "DataContext." and resolves it against the nearest UserControl
        /// ancestor, so "OpenCommand" becomes "DataContext.OpenCommand" on that ancestor rather
        /// than on the item.
        /// </summary>
        private static Binding ViewModelBinding(string path)
        {
            return new Binding("DataContext." + path)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            };
        }

        /// <summary>
        /// The template is static, so every list that uses it builds its buttons through the same
        /// factory.
        /// </summary>
        public static FuncDataTemplate<object> ActionTemplate { get; } = new FuncDataTemplate<object>((item, scope) =>
        {
            var button = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 8),
                Padding = new Thickness(12, 8, 12, 8)
            };
            button.Bind(ContentControl.ContentProperty, new Binding("Title"));
            button.Bind(Button.CommandProperty, ViewModelBinding("OpenCommand"));
            // A binding with no path binds to the item itself, so the command receives the clicked
            // item.
            button.Bind(Button.CommandParameterProperty, new Binding());
            return button;
        });

        public static FuncDataTemplate<object> EntryTemplate { get; } = new FuncDataTemplate<object>((item, scope) =>
        {
            var panel = new StackPanel
            {
                Spacing = 3,
                Margin = new Thickness(4, 6, 4, 6)
            };

            // The name and badge columns size to their content, and the version takes the
            // remaining width and sits at the right.
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*"),
                ColumnSpacing = 8
            };
            panel.Children.Add(header);

            var heading = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            heading.Classes.Add("heading");
            heading.Bind(TextBlock.TextProperty, new Binding("Name"));
            header.Children.Add(heading);

            var badge = new Border();
            Grid.SetColumn(badge, 1);
            badge.Classes.Add("badge");
            // The badge appears only while the item's Status.IsActive is true, and its text comes
            // from the view model's ActiveLabel, so every badge shows the same label.
            badge.Bind(Visual.IsVisibleProperty, new Binding("Status.IsActive"));
            header.Children.Add(badge);

            var badgeText = new TextBlock();
            badgeText.Bind(TextBlock.TextProperty, ViewModelBinding("ActiveLabel"));
            badge.Child = badgeText;

            var detail = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(detail, 2);
            detail.Classes.Add("explaining");
            detail.Bind(TextBlock.TextProperty, new Binding("Version"));
            header.Children.Add(detail);

            var description = new TextBlock
            {
                MaxLines = 2,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            description.Classes.Add("explaining");
            description.Bind(TextBlock.TextProperty, new Binding("Description"));
            // The description is hidden when HasDescription is false, and at most two lines show
            // before an ellipsis trims the rest.
            description.Bind(Visual.IsVisibleProperty, new Binding("HasDescription"));
            panel.Children.Add(description);

            return panel;
        });
    }
}
