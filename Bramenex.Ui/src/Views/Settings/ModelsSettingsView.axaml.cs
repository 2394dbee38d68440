/*
 * Avalonia user control with no logic beyond loading its XAML-defined layout.
 */
using Avalonia.Controls;

namespace Bramenex.Ui.Views.Settings;

public sealed partial class ModelsSettingsView : UserControl
{
    public ModelsSettingsView()
    {
        InitializeComponent();
    }
}
