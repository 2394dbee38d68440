/*
 * Builds a navigation rail from the shell view model and keeps it in step with that model's
 * property changes. A change to the chat list rebuilds the whole rail, while running chats, fold
 * state, selection and the settings row are patched in place on the items already built. Every
 * entry's control is recorded against its NavEntry, so a selection made in the view model can find
 * its control, and a selection made in the rail flows back through the item's Tag. The syncing
 * flag marks writes made by this view, so the selection and fold handlers do not echo them back to
 * the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Bramenex.Client.ViewModels;
using FluentAvalonia.UI.Controls;
using ShellVm = Bramenex.Client.ViewModels.ShellViewModel;

namespace Bramenex.Ui.Views;

/// The shell around the page table: the navigation the roster names, where each section's page goes, 
/// and the spoken live regions. Routing, auto-sizing and accent selection are FluentAvalonia's.
public sealed partial class ShellView : UserControl
    {
        /// <summary>
        /// Looked up once in the constructor; if the loaded XAML has no control named "Nav",
        /// construction throws.
        /// </summary>
        private readonly FANavigationView nav;
        /// <summary>
        /// Every item made by Item, keyed by its entry, including chats inside folders. Selection
        /// lookup and spinner updates both depend on it. An entry that appears twice keeps only the
        /// last control built for it.
        /// </summary>
        private readonly Dictionary<NavEntry, FANavigationViewItem> items = new();
        /// <summary>
        /// Agent folders keyed by the group key, which ShowFolds compares with the selected entry's
        /// AgentId.
        /// </summary>
        private readonly Dictionary<string, FANavigationViewItem> agentItems = new();
        private ShellVm? vm;
        private FANavigationViewItem? archive;
        private FANavigationViewItem? settings;
        /// <summary>
        /// True while this view is writing selection or fold state itself; the rail's change
        /// handlers ignore events raised during that time.
        /// </summary>
        private bool syncing;

        public ShellView()
        {
            AvaloniaXamlLoader.Load(this);
            nav = this.FindControl<FANavigationView>("Nav")
                ?? throw new InvalidOperationException("Nav");
            nav.SelectionChanged += OnSelectionChanged;
            // ShowFolds does nothing while the pane is closed, so folds are brought up to date
            // when it opens.
            nav.PaneOpened += delegate { ShowFolds(); };
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);
            // Detaching from the old model first stops a replaced model from still driving this
            // view. A DataContext that is not a ShellVm leaves vm null, and the rebuild then
            // empties the rail.
            if (vm != null)
            {
                vm.PropertyChanged -= OnViewModelChanged;
            }
            vm = DataContext as ShellVm;
            if (vm != null)
            {
                vm.PropertyChanged += OnViewModelChanged;
            }
            BuildItems();
        }

        private void OnViewModelChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ShellVm.Chats):
                    BuildItems();
                    break;
                case nameof(ShellVm.RunningChats):
                    ShowRunning();
                    break;
                case nameof(ShellVm.ArchiveExpanded):
                    // Skips the case where the item already matches. That case includes the echo
                    // of this view's own keep call, which has just stored the item's state.
                    if (archive != null && archive.IsExpanded != vm?.ArchiveExpanded)
                    {
                        ShowFolds();
                    }
                    break;
                case nameof(ShellVm.Selected):
                    ShowSelected();
                    break;
                case nameof(ShellVm.SettingsLine):
                // Both values appear in the settings row, so either change redraws it.
                case nameof(ShellVm.NeedsAttention):
                    ShowSettings();
                    break;
            }
        }

        /// The rail: the shelf first, agents folding their plain chats under them, plain chats as they were, 
        /// the archive folded at the last, settings at the foot.
        private void BuildItems()
        {
            // Clearing and refilling the rail can raise selection and expansion events; with the
            // flag set, none of them is written back.
            syncing = true;
            try
            {
                items.Clear();
                archive = null;
                agentItems.Clear();
                settings = null;
                nav.MenuItems.Clear();
                nav.FooterMenuItems.Clear();
                // Returns with an empty rail. The finally block still resets the flag, but the
                // ShowSelected call below is skipped.
                if (vm == null)
                {
                    return;
                }
                foreach (var entry in vm.Sections)
                {
                    nav.MenuItems.Add(Item(entry));
                }
                nav.MenuItems.Add(new FANavigationViewItemHeader { Content = vm.ChatsHeader });
                if (vm.HasChats)
                {
                    foreach (var group in vm.AgentChats)
                    {
                        // The folder is built first and then stored under its key. Its fold
                        // handler checks the dictionary only on later changes.
                        nav.MenuItems.Add(agentItems[group.Key] = AgentItem(vm, group));
                    }
                    foreach (var entry in vm.PlainChats)
                    {
                        nav.MenuItems.Add(Item(entry));
                    }
                }
                else
                {
                    // A disabled placeholder with no Tag, which OnSelectionChanged ignores.
                    nav.MenuItems.Add(new FANavigationViewItem
                    {
                        Content = vm.NoChatsText,
                        SelectsOnInvoked = false,
                        IsEnabled = false,
                        Classes = { "empty" }
                    });
                }
                if (vm.HasArchived)
                {
                    nav.MenuItems.Add(archive = ArchiveItem(vm));
                }
                nav.FooterMenuItems.Add(settings = Item(vm.SettingsEntry));
                ShowSettings();
            }
            finally
            {
                syncing = false;
            }
            ShowSelected();
        }

        private FANavigationViewItem Item(NavEntry entry)
        {
            var item = new FANavigationViewItem
            {
                Content = vm?.IsRunning(entry) == true ? Running(entry.Title) : entry.Title,
                Tag = entry,
                IconSource = new FASymbolIconSource { Symbol = SymbolFor(entry.Icon) }
            };
            // The spoken name stays the plain title, whichever content is shown.
            AutomationProperties.SetName(item, entry.Title);
            // For example, a title T with empty Help gives a tip of just T; with Help H, the tip
            // is T, a newline, then H.
            ToolTip.SetTip(item, entry.Help.Length > 0 ? entry.Title + "\n" + entry.Help : entry.Title);
            // Only chat routes get a context menu, and only when the model offers chat actions.
            if (entry.Route is Bramenex.Client.Navigation.Route.Chat chat && vm?.ChatActions is { } actions)
            {
                item.ContextFlyout = ChatMenu(actions, chat.Id, entry.Archived);
            }
            items[entry] = item;
            return item;
        }

        /// A spinner next to a chat that is running, swapped in and out when the set changes, so the 
        /// whole rail is not rebuilt when a run toggles.
        private void ShowRunning()
        {
            if (vm == null)
            {
                return;
            }
            foreach (var (entry, item) in items)
            {
                if (entry.Route is not Bramenex.Client.Navigation.Route.Chat)
                {
                    continue;
                }
                var running = vm.IsRunning(entry);
                // Here `is` binds tighter than `!=`. A chat that is running but still shows a
                // plain string gets the Grid; a chat that has stopped but still shows a Grid goes
                // back to the string. Items already in the right state are left untouched.
                if (running != item.Content is Grid)
                {
                    item.Content = running ? Running(entry.Title) : entry.Title;
                }
            }
        }

        /// <summary>
        /// The title takes the star column and trims with an ellipsis, while the 14-pixel ring sits
        /// in the Auto column at the right edge.
        /// </summary>
        private static Grid Running(string title) => new()
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Children =
            {
                new TextBlock { Text = title, TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis,
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center },
                new FAProgressRing { IsIndeterminate = true, Width = 14, Height = 14, Margin = new Avalonia.Thickness(8, 0, 4, 0),
                    VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center, [Grid.ColumnProperty] = 1 }
            }
        };

        /// The settings row as the tray sees it: a credential waiting to be saved is named here, 
        /// where neither the tray nor the notification reaches.
        private void ShowSettings()
        {
            if (settings == null || vm == null)
            {
                return;
            }
            var title = vm.SettingsEntry.Title;
            var explaining = vm.SettingsLine;
            var attention = vm.NeedsAttention;
            // Empty parts are dropped. With title T, an empty SettingsLine and attention set, the
            // spoken name is "T, A" and the tip is T and A on two lines, where A is AttentionText.
            var words = new[] { title, explaining, attention ? vm.AttentionText : "" }.Where(w => w.Length > 0).ToList();
            AutomationProperties.SetName(settings, string.Join(", ", words));
            ToolTip.SetTip(settings, string.Join("\n", words));
            // With nothing extra to show, the row stays a plain string.
            if (explaining.Length == 0 && !attention)
            {
                settings.Content = title;
                return;
            }
            var text = new StackPanel
            {
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                Children =
                {
                    new TextBlock { Text = title }
                }
            };
            if (explaining.Length > 0)
            {
                // Without the trimming a long line ate the credential mark beside it.
                text.Children.Add(new TextBlock { Text = explaining, Classes = { "explaining" }, TextWrapping = Avalonia.Media.TextWrapping.NoWrap,
                    TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis });
            }
            // The text takes the star column, so the attention dot in the Auto column always keeps
            // its room.
            var panel = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Children = { text } };
            if (attention)
            {
                // The dot carries the attention text as its own spoken name.
                panel.Children.Add(new Avalonia.Controls.Shapes.Ellipse
                {
                    Classes = { "attention" },
                    [Grid.ColumnProperty] = 1,
                    [AutomationProperties.NameProperty] = vm.AttentionText
                });
            }
            settings.Content = panel;
        }

        /// The archive, carrying its chats; folded by the shell, so the choice is kept with the settings 
        /// rather than restored from every start.
        private FANavigationViewItem ArchiveItem(ShellVm shell)
        {
            // The check against the current archive field keeps an item from an earlier rebuild
            // from writing its state into the model.
            return FoldItem(shell.ArchiveHeader, FASymbol.Library, shell.Archived, shell.ArchiveExpanded,
                item => item == archive, open => shell.ArchiveExpanded = open);
        }

        /// One agent's folder: its chats beneath it, its state with the settings, so an agent is folded, 
        /// unfolded or left alone without anyone told about it.
        private FANavigationViewItem AgentItem(ShellVm shell, IGrouping<string, NavEntry> chats)
        {
            // The title comes from the group's first chat; First throws on an empty group. The
            // ContainsValue check plays the same role as the archive check, tying writes to the
            // folders of the latest build.
            return FoldItem(chats.First().AgentName, FASymbol.People, chats, shell.AgentExpanded(chats.Key),
                agentItems.ContainsValue, open => shell.SetAgentExpanded(chats.Key, open));
        }

        /// A folder in the rail, its state kept where the caller puts it. Only when the pane is open, so a 
        /// pane opening over the working width has nothing of it hung open at the pane's own width; the switch 
        /// back then is the user's.
        private FANavigationViewItem FoldItem(string title, FASymbol icon, IEnumerable<NavEntry> chats, bool open,
            Func<FANavigationViewItem, bool> current, Action<bool> keep)
        {
            var item = new FANavigationViewItem
            {
                Content = title,
                SelectsOnInvoked = false,
                IconSource = new FASymbolIconSource { Symbol = icon }
            };
            foreach (var entry in chats)
            {
                item.MenuItems.Add(Item(entry));
            }
            // The state is set before the handler is attached, so the initial value is never
            // stored back.
            item.IsExpanded = open;
            item.PropertyChanged += (_, e) =>
            {
                // A change is stored only when it comes from the user: it is not a sync write, the
                // pane is open, and the folder belongs to the current rail.
                if (e.Property == FANavigationViewItem.IsExpandedProperty && !syncing && nav.IsPaneOpen
                    && current(item))
                {
                    keep(item.IsExpanded);
                }
            };
            return item;
        }

        private void ShowFolds()
        {
            if (vm == null || !nav.IsPaneOpen)
            {
                return;
            }
            // ShowSelected calls this with the flag already set. Restoring the earlier value,
            // instead of clearing it, keeps that caller's guard in place.
            var wasSyncing = syncing;
            syncing = true;
            try
            {
                if (archive != null)
                {
                    // An archived selection forces the archive open. Because this happens under
                    // the flag, the forced state is not stored as the user's choice.
                    archive.IsExpanded = vm.ArchiveExpanded || vm.Selected?.InArchive == true;
                }
                foreach (var (agent, item) in agentItems)
                {
                    // Each agent folder is opened the same way when the selected chat belongs to
                    // that agent.
                    item.IsExpanded = vm.AgentExpanded(agent) || vm.Selected?.AgentId == agent;
                }
            }
            finally
            {
                syncing = wasSyncing;
            }
        }

        /// A chat's own menu, built by the chat page where the dialogs and the navigation away from a removed chat are.
        private static MenuFlyout ChatMenu(IChatActions actions, string chatId, bool archived)
        {
            var menu = new MenuFlyout();
            // An archived chat offers Restore, which archives with false; other chats offer Rename
            // and Archive instead.
            if (archived)
            {
                Add(actions.RestoreText, () => actions.ArchiveAsync(chatId, false));
            }
            else
            {
                Add(actions.RenameText, () => actions.RenameAsync(chatId));
                Add(actions.ArchiveText, () => actions.ArchiveAsync(chatId, true));
            }
            // Delete always comes last, below a separator.
            menu.Items.Add(new Separator());
            Add(actions.DeleteText, () => actions.DeleteAsync(chatId));

            void Add(string header, Func<System.Threading.Tasks.Task> action)
            {
                var item = new MenuItem { Header = header };
                item.Click += (_, _) => action();
                menu.Items.Add(item);
            }
            return menu;
        }

        /// <summary>
        /// Any icon name not listed falls back to the Comment symbol; "Routines" and "Routine"
        /// share the Clock symbol.
        /// </summary>
        internal static FASymbol SymbolFor(string icon) => icon switch
        {
            "NewChat" => FASymbol.Edit,
            "Agents" => FASymbol.People,
            "Meetings" => FASymbol.Microphone,
            "Routines" => FASymbol.Clock,
            "Settings" => FASymbol.Setting,
            "Waiting" => FASymbol.Important,
            "Routine" => FASymbol.Clock,
            _ => FASymbol.Comment
        };

        private void ShowSelected()
        {
            syncing = true;
            try
            {
                // Folds are opened first, so the selected item's folder is already open when the
                // selection is set.
                ShowFolds();
                // If the selected entry has no control in the current rail, the rail's selection
                // is cleared to null.
                nav.SelectedItem = vm?.Selected is { } entry && items.TryGetValue(entry, out var item) ? item : null;
            }
            finally
            {
                syncing = false;
            }
        }

        private void OnSelectionChanged(object? sender, FANavigationViewSelectionChangedEventArgs e)
        {
            if (syncing || vm == null)
            {
                return;
            }
            // Folders and the placeholder carry no NavEntry Tag, so invoking them never changes
            // the model's selection.
            if (e.SelectedItem is FANavigationViewItem item && item.Tag is NavEntry entry)
            {
                // This raises Selected in the model, which runs ShowSelected under the flag; the
                // selection it sets therefore does not return here.
                vm.Selected = entry;
            }
        }
}
