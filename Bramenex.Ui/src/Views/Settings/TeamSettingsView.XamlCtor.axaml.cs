using Avalonia.Controls;

namespace Bramenex.Ui.Views.Settings;

/// <summary>
/// The team prefs section: the sync-code editor with generate, clear, cancel and save.
/// Code-behind is designer-generated init only — every interaction
/// goes through the bound view model.
/// </summary>
public sealed partial class TeamSettingsView : UserControl
{
    /// <summary>
    /// Without this call the markup never loads and the control stays empty.
    /// </summary>
    public TeamSettingsView() => InitializeComponent();
}
