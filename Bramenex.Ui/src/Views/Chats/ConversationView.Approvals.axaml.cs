using System;
using Avalonia;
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
            // The approvals under a run of steps, one card each.
            private static Panel BuildApprovalsItemsPanel()
            {
                // A new panel is built on every call, so no two hosts share one instance.
                var panel = new StackPanel();
                // Template priority lets a local Spacing value set on this panel later override
                // the 10.
                panel.SetValue(StackPanel.SpacingProperty, 10d, BindingPriority.Template);
                return panel;
            }

            private static Control BuildApproval()
            {
                // Bindings resolve against the card's DataContext, so each path must match a view
                // model member or that part shows nothing. The code block and the concern hide
                // through HasCode and HasConcern, not through empty text, so each flag must change
                // with its text. Line rows ignore the template arguments and get their ApprovalLine
                // as DataContext, so BuildApprovalLine binds ApprovalLine members.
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
                                    (line, scope) => BuildApprovalLine())
                            },
                            new Border
                            {
                                Classes = { "code" },
                                [!Border.IsVisibleProperty] = new Binding("HasCode"),
                                MaxHeight = 260d,
                                Child = new ScrollViewer
                                {
                                    HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                                    Content = new SelectableTextBlock
                                    {
                                        Classes = { "code" },
                                        [!TextBlock.TextProperty] = new Binding("Code"),
                                        TextWrapping = TextWrapping.NoWrap
                                    }
                                }
                            },
                            new TextBlock
                            {
                                Classes = { "explaining" },
                                [!TextBlock.TextProperty] = new Binding("Concern"),
                                [!TextBlock.IsVisibleProperty] = new Binding("HasConcern"),
                                TextWrapping = TextWrapping.Wrap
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
                                        // shown. Only "always" hides, when the call is not a
                                        // connector's.
                                        [!ContentControl.ContentProperty] = new Binding("DenyText"),
                                        [!Button.CommandProperty] = new Binding("DenyCommand")
                                    },
                                    new Button
                                    {
                                        [!ContentControl.ContentProperty] = new Binding("AlwaysText"),
                                        [!Button.CommandProperty] = new Binding("AlwaysCommand"),
                                        [!Button.IsVisibleProperty] = new Binding("CanAlways"),
                                        [!ToolTip.TipProperty] = new Binding("AlwaysHelp")
                                    },
                                    new Button
                                    {
                                        Classes = { "accent" },
                                        [!ContentControl.ContentProperty] = new Binding("AllowText"),
                                        [!Button.CommandProperty] = new Binding("AllowCommand")
                                    }
                                }
                            }
                        }
                    }
                };
            }

            // One line of an approval card; its kind picks the approval style's class.
            private static Control BuildApprovalLine()
            {
                var line = new SelectableTextBlock
                {
                    Classes = { "approval" },
                    [!TextBlock.TextProperty] = new Binding("Text"),
                };
                line.BindClass("name", new Binding("IsName"), null);
                line.BindClass("quiet", new Binding("IsQuiet"), null);
                line.BindClass("warn", new Binding("IsWarn"), null);
                return line;
            }
    }
}
