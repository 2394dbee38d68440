/*
 * Builds the controls for one library row in code: a bordered five-column grid holding an icon, a
 * text stack, a status label, a toggle and action buttons. Bindings without a prefix read the
 * row's own item, such as Name, Description or HasWarning. PageBinding instead reads from the
 * DataContext of the nearest UserControl ancestor, which supplies labels and commands. Every
 * command receives the row item as its parameter. AddTaskListItems builds the shared task list
 * entries twice: once for the right-click context menu and once for the flyout of the "more"
 * button.
 */
#pragma warning disable 1591, 1573, 436, 114
namespace Bramenex.Ui.Views.Agents
{
    using System;
    using Avalonia;
    using Avalonia.Automation;
    using Avalonia.Controls;
    using Avalonia.Data;
    using Avalonia.Layout;
    using Avalonia.Media;
    using FluentAvalonia.UI.Controls;


    /// <summary>
    /// AgentsPageView
    /// </summary>
    public sealed partial class AgentsPageView : global::Avalonia.Controls.UserControl
    {
        private partial class XamlClosure_4
        {
            /// <summary>
            /// The service provider is not used. Each call creates a new set of controls and
            /// returns the Border as the root of one row.
            /// </summary>
            public static object Build_3(global::System.IServiceProvider param)
            {
                Border border = new Border();
                // The brush comes from a resource observable, so the border follows later changes
                // to that resource instead of keeping one captured value.
                border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("BramenexHairline"));
                // A bottom-only one-pixel border draws a divider between rows stacked one above
                // another.
                border.BorderThickness = new Thickness(0.0, 0.0, 0.0, 1.0);
                border.Padding = new Thickness(14.0, 10.0, 14.0, 10.0);
                // A transparent brush, rather than no brush, lets the row's empty areas receive
                // pointer input, so right-clicking anywhere on the row opens the context menu.
                border.Background = Brushes.Transparent;

                ContextMenu contextMenu = new ContextMenu();
                // The context menu starts with one extra details entry, visible only when
                // IsConfigured is true. The flyout below lacks this entry and gets only the shared
                // items.
                contextMenu.Items.Add(CreateMenuItem(PageBinding("TaskListDetailsLabel"), "IsConfigured", "TaskListsCommand"));
                AddTaskListItems(contextMenu.Items);
                border.ContextMenu = contextMenu;

                Grid grid = new Grid();
                // The columns are icon, text filling the remaining width, status, toggle and
                // actions. The Grid.SetColumn indexes 1 to 4 used below must match this order.
                grid.ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto");
                grid.ColumnSpacing = 12.0;
                border.Child = grid;

                SymbolIcon icon = new SymbolIcon();
                icon.Symbol = Symbol.Library;
                icon.FontSize = 16.0;
                icon.Bind(FAIconElement.ForegroundProperty, icon.GetResourceObservable("BramenexText2"));
                icon.VerticalAlignment = VerticalAlignment.Top;
                icon.Margin = new Thickness(0.0, 2.0, 0.0, 0.0);
                // The icon sets no column, so it takes the default column 0.
                grid.Children.Add(icon);

                StackPanel textPanel = new StackPanel();
                Grid.SetColumn(textPanel, 1);
                textPanel.Spacing = 2.0;
                grid.Children.Add(textPanel);

                TextBlock nameText = new TextBlock();
                nameText.Classes.Add("text");
                nameText.FontWeight = FontWeight.Medium;
                nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
                textPanel.Children.Add(nameText);

                TextBlock descriptionText = new TextBlock();
                descriptionText.Classes.Add("explaining");
                descriptionText.Bind(TextBlock.TextProperty, new Binding("Description"));
                descriptionText.MaxLines = 2;
                // Description is limited to two lines, and any overflow ends in an ellipsis.
                descriptionText.TextTrimming = TextTrimming.CharacterEllipsis;
                textPanel.Children.Add(descriptionText);

                TextBlock warningText = new TextBlock();
                warningText.Classes.Add("warn");
                warningText.Bind(TextBlock.TextProperty, new Binding("Warning"));
                // The warning text stays bound, but the line is shown only while HasWarning is
                // true, so an empty warning takes no space.
                warningText.Bind(Visual.IsVisibleProperty, new Binding("HasWarning"));
                textPanel.Children.Add(warningText);

                TextBlock noteText = new TextBlock();
                noteText.Classes.Add("explaining");
                noteText.Bind(TextBlock.TextProperty, new Binding("Note"));
                noteText.Bind(Visual.IsVisibleProperty, new Binding("HasNote"));
                noteText.Opacity = 0.8;
                noteText.FontSize = 12.0;
                textPanel.Children.Add(noteText);

                TextBlock statusText = new TextBlock();
                Grid.SetColumn(statusText, 2);
                statusText.Classes.Add("accent");
                statusText.Bind(TextBlock.TextProperty, new Binding("NewFilesText"));
                statusText.Bind(Visual.IsVisibleProperty, new Binding("HasNewFiles"));
                statusText.VerticalAlignment = VerticalAlignment.Center;
                grid.Children.Add(statusText);

                ToggleSwitch toggle = new ToggleSwitch();
                Grid.SetColumn(toggle, 3);
                toggle.Bind(Visual.IsVisibleProperty, new Binding("IsConfigured"));
                // OneWay means flipping the switch never writes IsEnabled back to the item. Any
                // change has to come through the bound command, which receives the row item.
                toggle.Bind(ToggleSwitch.IsCheckedProperty, new Binding("IsEnabled") { Mode = BindingMode.OneWay });
                toggle.Bind(ToggleSwitch.OnContentProperty, PageBinding("ToggleAutomationName"));
                toggle.Bind(ToggleSwitch.OffContentProperty, PageBinding("ToggleAutomationName"));
                toggle.Bind(ToolTip.TipProperty, PageBinding("ToggleTooltip"));
                toggle.Bind(AutomationProperties.NameProperty, PageBinding("ToggleAutomationName"));
                toggle.VerticalAlignment = VerticalAlignment.Center;
                toggle.Bind(Button.CommandProperty, PageBinding("SaveSettingCommand"));
                // A Binding with no path resolves to the DataContext itself, which is the row item
                // rather than the page.
                toggle.Bind(Button.CommandParameterProperty, new Binding());
                grid.Children.Add(toggle);

                StackPanel actionsPanel = new StackPanel();
                Grid.SetColumn(actionsPanel, 4);
                actionsPanel.Orientation = Orientation.Horizontal;
                actionsPanel.Spacing = 4.0;
                actionsPanel.VerticalAlignment = VerticalAlignment.Center;
                grid.Children.Add(actionsPanel);

                // Both action buttons run TaskListsCommand. They differ only in their label and in
                // the flag that controls their visibility.
                actionsPanel.Children.Add(CreateActionButton("TaskListDetailsLabel", "IsConfigured"));
                actionsPanel.Children.Add(CreateActionButton("NewFilesShortLabel", "HasNewFiles"));

                Button moreButton = new Button();
                moreButton.Background = Brushes.Transparent;
                moreButton.BorderThickness = new Thickness(0.0, 0.0, 0.0, 0.0);
                moreButton.Padding = new Thickness(8.0, 8.0, 8.0, 8.0);
                moreButton.Bind(AutomationProperties.NameProperty, PageBinding("TaskListDetailsTooltip"));
                moreButton.Bind(ToolTip.TipProperty, PageBinding("TaskListDetailsTooltip"));
                MenuFlyout flyout = new MenuFlyout();
                flyout.Placement = PlacementMode.BottomEdgeAlignedRight;
                // The flyout is given its own new MenuItem instances. A control can have only one
                // parent, so the items in the context menu cannot be reused here.
                AddTaskListItems(flyout.Items);
                moreButton.Flyout = flyout;
                SymbolIcon moreIcon = new SymbolIcon();
                moreIcon.Symbol = Symbol.More;
                moreIcon.FontSize = 16.0;
                moreButton.Content = moreIcon;
                actionsPanel.Children.Add(moreButton);

                return border;
            }

            /// <summary>
            /// Items are added in display order. The separator and the delete entry share the
            /// IsConfigured condition, so both appear or hide together.
            /// </summary>
            private static void AddTaskListItems(ItemCollection items)
            {
                items.Add(CreateMenuItem(new Binding("TaskListDetails"), "HasTaskListDetails", "RenameTaskListCommand"));
                items.Add(CreateMenuItem(PageBinding("NewFilesLabel"), "HasNewFiles", "TaskListsCommand"));
                // Passing null for the visibility path leaves this entry always visible, whatever
                // the row's state.
                items.Add(CreateMenuItem(PageBinding("FilesUnchangedLabel"), null, "ShowUnchangedFilesCommand"));
                Separator separator = new Separator();
                separator.Bind(Visual.IsVisibleProperty, new Binding("IsConfigured"));
                items.Add(separator);
                items.Add(CreateMenuItem(PageBinding("DeleteTaskListContent"), "IsConfigured", "DeleteTaskListCommand"));
            }

            /// <summary>
            /// The header is taken as an IBinding, so callers can pass either a row binding
            /// (TaskListDetails) or a page binding. Visibility is bound only when a path is given.
            /// </summary>
            private static MenuItem CreateMenuItem(IBinding header, string? visibilityPath, string commandPath)
            {
                MenuItem item = new MenuItem();
                item.Bind(MenuItem.HeaderProperty, header);
                if (visibilityPath != null)
                {
                    item.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
                }
                item.Bind(MenuItem.CommandProperty, PageBinding(commandPath));
                item.Bind(MenuItem.CommandParameterProperty, new Binding());
                return item;
            }

            /// <summary>
            /// Only the label and the visibility flag vary between action buttons. The command and
            /// the row-item parameter are always the same.
            /// </summary>
            private static Button CreateActionButton(string contentPath, string visibilityPath)
            {
                Button button = new Button();
                button.Bind(Button.ContentProperty, PageBinding(contentPath));
                button.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
                button.Bind(Button.CommandProperty, PageBinding("TaskListsCommand"));
                button.Bind(Button.CommandParameterProperty, new Binding());
                return button;
            }

            /// <summary>
            /// The path is prefixed with "DataContext." and resolved against the nearest
            /// UserControl ancestor. For example, PageBinding("SaveSettingCommand") reads
            /// DataContext.SaveSettingCommand from that ancestor instead of from the row item.
            /// </summary>
            private static Binding PageBinding(string path)
            {
                return new Binding("DataContext." + path)
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
                };
            }
        }
    }
}
