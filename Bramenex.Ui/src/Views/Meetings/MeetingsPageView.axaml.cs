/*
 * Avalonia user control whose content is defined by its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Meetings
{
    public sealed partial class MeetingsPageView : UserControl
    {
        public MeetingsPageView()
        {
            // Builds the control's visual tree from that markup when the view is constructed.
            AvaloniaXamlLoader.Load(this);
        }
    }
}
