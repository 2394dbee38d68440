/*
 * Avalonia user control whose content comes from its matching XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Chats;

public sealed partial class MeetingChatView : UserControl
{
    public MeetingChatView()
    {
        // Builds the control's visual content from that XAML during construction.
        AvaloniaXamlLoader.Load(this);
    }
}
