using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Meetings;

/// <summary>The template choice of the new-meeting and change-template dialogs.</summary>
public sealed partial class TemplatePickerView : UserControl
{
    public TemplatePickerView() => AvaloniaXamlLoader.Load(this);
}
