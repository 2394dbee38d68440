/*
 * Avalonia user control whose code-behind only builds its markup-defined content at construction.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace Bramenex.Ui.Views.Agents;

public sealed partial class AgentEditorView : UserControl
{
    public AgentEditorView() => InitializeComponent();
}
