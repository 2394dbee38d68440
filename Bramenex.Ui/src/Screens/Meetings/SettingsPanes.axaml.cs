using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Bramenex.Client.ViewModels.Meetings;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Screens.Meetings;

/// <summary>The meetings settings panes — New-meeting, Re-evaluate, Review,
/// models and meetings settings — expressed directly in XAML.</summary>
public partial class SettingsPanes : UserControl
{
    /// <summary>
    /// Builds this control from its XAML; without this call every pane stays empty.
    /// </summary>
    public SettingsPanes() => AvaloniaXamlLoader.Load(this);
}
