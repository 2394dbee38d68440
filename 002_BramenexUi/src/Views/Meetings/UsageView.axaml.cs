using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Meetings;

public sealed class UsageView : UserControl
{
    internal ItemsControl Rows;
    internal TextBlock Sum;

    public UsageView()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// Pass false when the constructor has already loaded the XAML.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }

        var nameScope = NameScopeExtensions.FindNameScope(this);
        Rows = nameScope?.Find<ItemsControl>("Rows");
        Sum = nameScope?.Find<TextBlock>("Sum");
    }
}
