/*
 * Loads the view's markup, then creates a SelectedCard for this control that reads field Ids from
 * a DoneViewModel.
 */
using System.Linq;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Bramenex.Client.ViewModels.Meetings;

namespace Bramenex.Ui.Views.Meetings;

public sealed partial class DoneView : UserControl
{
    private readonly SelectedCard selected;

    public DoneView()
    {
        AvaloniaXamlLoader.Load(this);
        // The cast throws if the model passed in is not a DoneViewModel.
        selected = new(this, vm => ((DoneViewModel)vm).Fields.Select(f => f.Id));
    }
}
