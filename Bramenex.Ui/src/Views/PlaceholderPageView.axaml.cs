using Avalonia.Controls;

namespace Bramenex.Ui.Views;

/// <summary>
/// Generic placeholder body for sections without their own page.
/// </summary>
public sealed partial class PlaceholderPageView : UserControl
{
    public PlaceholderPageView()
    {
        // Loads the paired XAML, whose compiled bindings expect a PlaceholderPageViewModel
        // DataContext.
        InitializeComponent();
    }
}
