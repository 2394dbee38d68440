/*
 * Avalonia user control whose layout comes entirely from its paired XAML.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Meetings;

public sealed partial class NewMeetingView : UserControl
{
    public NewMeetingView()
    {
        // Builds the control's content from its XAML; without this call the control stays empty.
        AvaloniaXamlLoader.Load(this);
    }
}
