using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Settings;

/// <summary>The remembered memory notes, with the toggle that turns memory on or off.</summary>
public sealed partial class MemorySettingsView : UserControl
{
    /// <summary>
    /// Builds the controls declared in the axaml; without this the view stays empty.
    /// </summary>
    public MemorySettingsView() => AvaloniaXamlLoader.Load(this);
}
