using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Meetings;

/// <summary>
/// The Settings page — a server-backed settings panel, navigation inside the main window rather
/// than its own screen. Left rail is the pane list; the right shows the selected pane's view model
/// (General, Meetings, Memory, Models, Connectors, Team).
/// </summary>
public sealed partial class SettingsPageView : UserControl
{
    /// <summary>
    /// Compiled bindings assume a SettingsPageViewModel DataContext.
    /// </summary>
    public SettingsPageView()
    {
        // Loads the paired markup; without it the page stays empty.
        AvaloniaXamlLoader.Load(this);
    }
}
