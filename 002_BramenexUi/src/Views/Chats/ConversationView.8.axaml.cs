using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Bramenex.Client.ViewModels.Chats;

namespace Bramenex.Ui.Views.Chats
{
    public sealed partial class ConversationView : UserControl
    {
        private partial class XamlClosure_9
        {
            public static object Build_12(IServiceProvider serviceProvider)
            {
                // A new panel is built on every call, so no two hosts share one instance.
                var panel = new StackPanel();
                // Template priority lets a local Spacing value set on this panel later override
                // the 10.
                panel.SetValue(StackPanel.SpacingProperty, 10d, BindingPriority.Template);
                return panel;
            }

            public static object Build_13(IServiceProvider serviceProvider)
            {
                // Bindings resolve against the card's DataContext, so each path must match a view
                // model member or that part shows nothing. The output block and explanation hide
                // through HasCommittedOutput and HasExplanation, not through empty text, so each
                // flag must change with its text. Line rows ignore the template arguments and get
                // their ApprovalLine as DataContext, so Build_14 binds ApprovalLine members.
                // Output never wraps and stops growing at 260 units, so long or wide output
                // scrolls inside the card.
                return new Border
                {
                    Classes = { "card", "waiting" },
                    Child = new StackPanel
                    {
                        Spacing = 8d,
                        Children =
                        {
                            new TextBlock
                            {
                                Classes = { "heading" },
                                [!TextBlock.TextProperty] = new Binding("Title")
                            },
                            new ItemsControl
                            {
                                [!ItemsControl.ItemsSourceProperty] = new Binding("Lines"),
                                ItemTemplate = new FuncDataTemplate<ApprovalLine>(
                                    (line, scope) => (Control)Build_14(serviceProvider))
                            },
                            new Border
                            {
                                Classes = { "code" },
                                [!Border.IsVisibleProperty] = new Binding("HasCommittedOutput"),
                                MaxHeight = 260d,
                                Child = new ScrollViewer
                                {
                                    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                                    Content = new SelectableTextBlock
                                    {
                                        Classes = { "code" },
                                        [!TextBlock.TextProperty] = new Binding("CommittedOutput"),
                                        TextWrapping = TextWrapping.NoWrap
                                    }
                                }
                            },
                            new TextBlock
                            {
                                Classes = { "explaining" },
                                [!TextBlock.TextProperty] = new Binding("Explanation"),
                                [!TextBlock.IsVisibleProperty] = new Binding("HasExplanation")
                            },
                            new StackPanel
                            {
                                Orientation = Orientation.Horizontal,
                                Spacing = 8d,
                                HorizontalAlignment = HorizontalAlignment.Right,
                                Children =
                                {
                                    new Button
                                    {
                                        // This button has no visibility binding and is always
                                        // shown. Only the deny button hides, when HasDenyCommand
                                        // is false.
                                        [!ContentControl.ContentProperty] = new Binding("SecondaryLabel"),
                                        [!Button.CommandProperty] = new Binding("SecondaryCommand")
                                    },
                                    new Button
                                    {
                                        [!ContentControl.ContentProperty] = new Binding("DenyLabel"),
                                        [!Button.CommandProperty] = new Binding("DenyCommand"),
                                        [!Button.IsVisibleProperty] = new Binding("HasDenyCommand"),
                                        [!ToolTip.TipProperty] = new Binding("DenyTooltip")
                                    },
                                    new Button
                                    {
                                        Classes = { "accent" },
                                        [!ContentControl.ContentProperty] = new Binding("AllowLabel"),
                                        [!Button.CommandProperty] = new Binding("AllowCommand")
                                    }
                                }
                            }
                        }
                    }
                };
            }
        }
    }
}
