using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Meetings;

/// <summary>Adds a word of the transcript to the glossary, then offers to evaluate again.</summary>
public sealed partial class GlossaryTermView : UserControl
{
    public GlossaryTermView() => AvaloniaXamlLoader.Load(this);
}
