using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Agents;

/// <summary>
/// The Agent Studio page, built in code by BuildLayout.
/// </summary>
public sealed partial class AgentsPageView : UserControl
{
    public AgentsPageView()
    {
        // Without this call the control has no content and renders empty.
        BuildLayout();
    }
}
