using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Meetings;

public sealed partial class ModelPickerView : UserControl
{
    public ModelPickerView()
    {
        // Loads the paired markup; the whole picker hides while HasModels is false.
        AvaloniaXamlLoader.Load(this);
    }
}
