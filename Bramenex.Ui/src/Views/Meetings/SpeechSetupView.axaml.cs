/*
 * Avalonia user control whose content is defined entirely in markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Meetings;

public sealed partial class SpeechSetupView : UserControl
{
    /// <summary>
    /// Loading at construction fills the control from its XAML.
    /// </summary>
    public SpeechSetupView() => AvaloniaXamlLoader.Load(this);
}
