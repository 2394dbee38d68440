using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Agents;

/// <summary>
/// The Agent Studio page. This code-behind is a thin shell: it only loads the XAML.
/// </summary>
public sealed partial class AgentsPageView : UserControl
{
    public AgentsPageView()
    {
        // Without this call the control has no content and renders empty.
        AvaloniaXamlLoader.Load(this);
    }
}
