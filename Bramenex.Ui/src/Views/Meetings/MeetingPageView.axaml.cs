/*
 * Keeps a shared room request in step with whether the meeting chat is open, across all meeting
 * views under one FANavigationView. Attaching finds or creates that navigation view's Shared and
 * counts this view into Views. Detaching counts it out and, on a later UI-thread pass, calls
 * Room.GiveBack if Views is zero. Sync runs on attach, data-context change, Bounds change and
 * MeetingChat change, and does nothing until there is a view model, a positive width and a place
 * in the visual tree.
 */
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Bramenex.Client.Meetings;
using Bramenex.Client.ViewModels.Meetings;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Meetings;

public sealed partial class MeetingPageView : UserControl
{
    /// <summary>
    /// One Shared per FANavigationView, so every meeting view under the same frame counts into one
    /// Views total and one Room.
    /// </summary>
    private static readonly AttachedProperty<Shared?> SharedProperty =
        AvaloniaProperty.RegisterAttached<MeetingPageView, FANavigationView, Shared?>("Shared");

    private Shared? shared;
    private MeetingPageViewModel? vm;
    /// <summary>
    /// True once this view has called Room.Make for the chat now open, so resizes and repeated
    /// change events do not ask again; cleared on detach.
    /// </summary>
    private bool asked;

    public MeetingPageView() => InitializeComponent();

    protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);

        if (this.FindAncestorOfType<FANavigationView>() is { } nv)
        {
            shared = nv.GetValue(SharedProperty);

            if (shared is null)
                nv.SetValue(SharedProperty, shared = new(nv));

            shared.Views++;
        }

        Sync();
    }

    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);

        asked = false;

        if (shared is not { } left)
            return;

        shared = null;

        left.Views--;

        // Posted rather than run at once, so a view attached before the queued callback runs
        // raises Views above zero again and the room is kept.
        Dispatcher.UIThread.Post(() =>
        {
            if (left.Views is 0)
                left.Room.GiveBack();
        });
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        // Unhook the previous view model so a replaced one no longer triggers Sync on this view.
        if (vm is not null)
            vm.PropertyChanged -= OnChanged;

        vm = DataContext as MeetingPageViewModel;

        if (vm is not null)
            vm.PropertyChanged += OnChanged;

        Sync();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == BoundsProperty)
            Sync();
    }

    private void OnChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(MeetingPageViewModel.MeetingChat))
            Sync();
    }

    private void Sync()
    {
        var width = Bounds.Width;

        if (vm is null || width <= 0d || !this.IsAttachedToVisualTree())
            return;

        var open = vm.MeetingChat is not null;

        // Make runs only when the chat goes from closed to open; while closed, GiveBack runs on
        // every Sync.
        if (open && !asked)
            shared?.Room.Make(width, MeetingLayout.RoomForChat);
        else if (!open)
            shared?.Room.GiveBack();

        asked = open;

        vm.RoomWidth = width;
    }
}
