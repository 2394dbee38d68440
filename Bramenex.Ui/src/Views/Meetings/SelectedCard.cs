using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Threading;
using Bramenex.Client.ViewModels.Meetings;

namespace Bramenex.Ui.Views.Meetings;

/// <summary>
/// Shared wiring for a picker slot: scroll the matching card into view when the VM asks, which is
/// what keeps summary ⇄ fields navigation natural.
/// </summary>
internal sealed class SelectedCard
{
    private readonly ItemsControl fields;
    private readonly Control summary;
    private readonly Func<MeetingColumnsViewModel, IEnumerable<string>> ids;
    private MeetingColumnsViewModel? vm;

    public SelectedCard(UserControl view, Func<MeetingColumnsViewModel, IEnumerable<string>> ids)
    {
        // The view must define both named controls, or construction throws.
        fields = view.FindControl<ItemsControl>("Fields") ?? throw new InvalidOperationException("Fields");
        summary = view.FindControl<Control>("SummaryCard") ?? throw new InvalidOperationException("SummaryCard");
        this.ids = ids;

        view.DataContextChanged += (_, _) =>
        {
            // Unhook the previous view model first, or it keeps firing OnChanged after the view
            // has moved on.
            if (vm is not null) vm.PropertyChanged -= OnChanged;
            vm = view.DataContext as MeetingColumnsViewModel;
            if (vm is not null) vm.PropertyChanged += OnChanged;
        };
    }

    private void OnChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Posted so layout has seen a just-expanded config / a just-switched selection first;
        // scrolling before the card has its final bounds lands a screen short.
        if (e.PropertyName != nameof(MeetingColumnsViewModel.ScrollToCard) || vm?.ScrollToCard is null) return;
        Dispatcher.UIThread.Post(() =>
        {
            // VM may have gone and a stale ask must lose to a newer one.
            var id = vm?.ScrollToCard;
            if (id is null || id != vm!.Selected) return;
            // "summary" is reserved for the summary card and is never looked up in ids.
            if (id == "summary") { summary.BringIntoView(); return; }
            // Position in ids must match container order in Fields; an unknown id gives -1, and an
            // index with no container yet also scrolls nothing.
            var i = ids(vm).ToList().IndexOf(id);
            if (i >= 0 && fields.ContainerFromIndex(i) is { } c) c.BringIntoView();
        }, DispatcherPriority.Background);
    }
}
