using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Meetings;

public sealed partial class MicrophonePickerView : UserControl
{
    public MicrophonePickerView()
    {
        // Loads the paired markup; the hint line shows only when Hint is non-null.
        AvaloniaXamlLoader.Load(this);
    }
}
