/*
 * Avalonia user control whose content is defined only in markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Meetings;

public sealed partial class UsageView : UserControl
{
    public UsageView()
    {
        // Loads the paired XAML into this instance; without it the control shows nothing.
        AvaloniaXamlLoader.Load(this);
    }
}
