using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Settings;

/// <summary>
/// First-run welcome: team sign-in or an own key, then a model choice.
/// </summary>
public sealed partial class WelcomeView : UserControl
{
    public WelcomeView()
    {
        // Loads the paired markup; without it the view renders empty.
        AvaloniaXamlLoader.Load(this);
    }
}
