using Avalonia.Controls;

namespace Bramenex.Ui.Views;

/// <summary>
/// The landing page: the greeting by the hour, a hint, and the way to a new chat.
/// </summary>
public sealed partial class HomePageView : UserControl
{
    public HomePageView()
    {
        // Loads the paired XAML, whose compiled bindings expect a HomePageViewModel DataContext.
        InitializeComponent();
    }
}
