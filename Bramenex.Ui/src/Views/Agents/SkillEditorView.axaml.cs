/*
 * User control whose constructor fills itself from its associated Avalonia XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Agents;

public sealed partial class SkillEditorView : UserControl
{
    public SkillEditorView()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
