/*
 * Builds, in code, the control tree for one message the user sent: a right-aligned bubble that
 * stacks attachments, text and a skills line. Each part binds by name to the inherited data
 * context and hides when its Has flag is false.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Bramenex.Client.ViewModels.Chats;

namespace Bramenex.Ui.Views.Chats
{
    public sealed partial class ConversationView : UserControl
    {
        private static Control BuildSentMessage()
        {
            var attachments = new ItemsControl
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                ItemsPanel = new FuncTemplate<Panel>(() => new StackPanel { Spacing = 6d }),
                ItemTemplate = new FuncDataTemplate<SentAttachmentViewModel>((_, _) => BuildSentAttachment())
            };
            // These string paths resolve only at runtime, so a misspelled property name causes no
            // compile error.
            attachments.Bind(ItemsControl.ItemsSourceProperty, new Binding("Attachments"));
            attachments.Bind(Visual.IsVisibleProperty, new Binding("HasAttachments"));

            var message = new SelectableTextBlock();
            message.Classes.Add("message");
            message.Bind(TextBlock.TextProperty, new Binding("Text"));
            message.Bind(Visual.IsVisibleProperty, new Binding("HasText"));

            var explaining = new TextBlock();
            explaining.Classes.Add("explaining");
            explaining.Bind(TextBlock.TextProperty, new Binding("Skills"));
            explaining.Bind(Visual.IsVisibleProperty, new Binding("HasSkills"));
            // The tooltip shows SkillsHelp while the visible text shows only Skills.
            explaining.Bind(ToolTip.TipProperty, new Binding("SkillsHelp"));

            // Child order sets display order: attachments, then text, then the skills it names.
            var content = new StackPanel { Spacing = 6d };
            content.Children.Add(attachments);
            content.Children.Add(message);
            content.Children.Add(explaining);

            var bubble = new Border
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(48d, 0d, 0d, 0d),
                Child = content
            };
            bubble.Classes.Add("you");
            return bubble;
        }
    }
}
