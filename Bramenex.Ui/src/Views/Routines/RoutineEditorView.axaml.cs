/*
 * Avalonia user control that loads its markup-defined layout when constructed.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Bramenex.Client.ViewModels.Routines;

namespace Bramenex.Ui.Views.Routines;

public sealed partial class RoutineEditorView : UserControl
{
    public RoutineEditorView()
    {
        InitializeComponent();
    }
}
