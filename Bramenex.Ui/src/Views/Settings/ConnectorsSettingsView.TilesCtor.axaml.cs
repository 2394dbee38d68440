/*
 * Builds the connectors settings control, loading its markup-defined layout when constructed.
 */
namespace Bramenex.Ui.Views.Settings;

using Avalonia.Controls;

public sealed partial class ConnectorsSettingsView : UserControl
{
    public ConnectorsSettingsView()
    {
        InitializeComponent();
    }
}
