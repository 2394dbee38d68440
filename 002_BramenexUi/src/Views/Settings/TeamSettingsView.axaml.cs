using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Ui.ViewModels.Settings;
using Microsoft.Extensions.DependencyInjection;

namespace Bramenex.Ui.Views.Settings;

public sealed partial class TeamSettingsView : UserControl
{
    public TeamSettingsView()
    {
        // Loads the paired markup; skipping it leaves the view with no controls.
        AvaloniaXamlLoader.Load(this);
    }
}
