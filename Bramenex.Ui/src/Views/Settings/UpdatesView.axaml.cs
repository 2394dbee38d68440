/*
 * Avalonia user control whose constructor loads its layout from the matching XAML markup.
 */
using Avalonia.Controls;

namespace Bramenex.Ui.Views.Settings;

public sealed partial class UpdatesView : UserControl
{
    public UpdatesView() => InitializeComponent();
}
