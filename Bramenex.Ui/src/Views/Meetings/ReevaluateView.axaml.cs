using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Meetings;

/// <summary>Runs the evaluation of a meeting again, with the model picked here.</summary>
public sealed partial class ReevaluateView : UserControl
{
    public ReevaluateView() => AvaloniaXamlLoader.Load(this);
}
