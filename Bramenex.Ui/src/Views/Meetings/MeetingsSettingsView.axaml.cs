using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Meetings;

/// <summary>The meetings pane of the settings (MeetingsSettingsViewModel).</summary>
public sealed partial class MeetingsSettingsView : UserControl
{
    public MeetingsSettingsView() => AvaloniaXamlLoader.Load(this);
}
