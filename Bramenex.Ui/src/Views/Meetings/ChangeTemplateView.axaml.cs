/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace Bramenex.Ui.Views.Meetings;

public sealed partial class ChangeTemplateView : UserControl
{
    public ChangeTemplateView()
    {
        InitializeComponent();
    }
}
