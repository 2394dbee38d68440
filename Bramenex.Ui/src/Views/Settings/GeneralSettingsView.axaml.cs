using Avalonia.Controls;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Settings;

/// <summary>The General settings page: appearance, agent defaults, behaviour and expert toggles, updates.</summary>
public sealed partial class GeneralSettingsView : UserControl
{
    /// <summary>
    /// Loads the AXAML, whose bindings expect a GeneralSettingsViewModel DataContext.
    /// </summary>
    public GeneralSettingsView() => InitializeComponent();
}
