/*
 * A user control whose constructor fills it from its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Routines;

public sealed partial class RoutinesPageView : UserControl
{
    /// <summary>
    /// Without this load, the control would have no content.
    /// </summary>
    public RoutinesPageView() => AvaloniaXamlLoader.Load(this);
}
