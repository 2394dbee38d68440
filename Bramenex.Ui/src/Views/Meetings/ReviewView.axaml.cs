/*
 * Loads the review layout from XAML, then gives a SelectedCard this control and a selector
 * yielding each field Id of the ReviewViewModel.
 */
using System.Linq;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Threading;
using Bramenex.Client.ViewModels.Meetings;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Meetings;

public sealed partial class ReviewView : UserControl
{
    private readonly SelectedCard selected;

    public ReviewView()
    {
        AvaloniaXamlLoader.Load(this);
        // The cast throws if the passed view model isn't a ReviewViewModel.
        selected = new SelectedCard(this, vm => ((ReviewViewModel)vm).Fields.Select(f => f.Id));
    }
}
