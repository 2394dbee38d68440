/*
 * Code-behind for a transcript pane. Its context-menu handlers copy the selected transcript text
 * or pass it to the view model's glossary command. It also scrolls the segment list to the segment
 * the view model names in ScrollTo. It follows the view model's property changes from whenever the
 * data context is set, and holds back a scroll request made while the transcript is hidden until
 * it is shown.
 */
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Bramenex.Client.ViewModels.Meetings;

namespace Bramenex.Ui.Views.Meetings;

public sealed partial class TranscriptView : UserControl
{
    private readonly ItemsControl segments;
    private MeetingColumnsViewModel? vm;
    private bool pending;

    public TranscriptView()
    {
        AvaloniaXamlLoader.Load(this);
        // Fails at construction if the markup lacks the named list, rather than at the first
        // scroll.
        this.segments = this.FindControl<ItemsControl>("Segments") ?? throw new InvalidOperationException("Segments");
    }

    /// The selectable text block whose menu was opened last
    private SelectableTextBlock? menuTarget;

    /// The selectable text block whose context menu holds the clicked item
    private SelectableTextBlock? Target(object? sender)
    {
        // Only a menu item sender gets the remembered block, so any other sender yields null.
        return sender is MenuItem ? this.menuTarget : null;
    }

    private void OnMenuOpening(object? sender, EventArgs e)
    {
        if (sender is not MenuFlyout menu
            || menu.Target is not SelectableTextBlock block
            || menu.Items is not { Count: >= 1 } items)
        {
            return;
        }

        // The item handlers receive the menu item as sender, so they read the block from here.
        this.menuTarget = block;

        // Copy follows the selection -- grayed out with nothing selected
        if (items[0] is MenuItem copy)
        {
            copy.IsEnabled = block.CanCopy;
        }
    }

    private void OnCopy(object? sender, RoutedEventArgs e)
    {
        Target(sender)?.Copy();
    }

    /// <summary>Hands the block's selected text to the glossary command</summary>
    private void OnAddToGlossary(object? sender, RoutedEventArgs e)
    {
        this.vm?.AddToGlossaryCommand.Execute(Target(sender)?.SelectedText);
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (this.vm is not null)
        {
            // Detaching first stops the previous view model from still driving this view.
            this.vm.PropertyChanged -= this.OnChanged;
        }

        this.vm = this.DataContext as MeetingColumnsViewModel;
        if (this.vm is not null)
        {
            this.vm.PropertyChanged += this.OnChanged;
        }
    }

    private void OnChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case "ScrollTo" or "ScrollToCard":
                // For example, if ScrollTo becomes 7 while the transcript is hidden, pending turns
                // true and the check below returns; a later TranscriptShown change then falls
                // through and scrolls.
                this.pending = this.vm is { TranscriptShown: false, ScrollTo: not null };
                break;
            case "TranscriptShown" when this.pending:
                break;
            default:
                return;
        }

        if (this.vm is not { TranscriptShown: true, ScrollTo: not null })
        {
            return;
        }

        this.pending = false;
        // Background priority lets pending layout finish first, and the state is checked again
        // because it may change before the callback runs.
        Dispatcher.UIThread.Post(
            () =>
            {
                if (this.vm is not { TranscriptShown: true, ScrollTo: { } n })
                {
                    return;
                }

                // Finds the first segment whose N matches; with no match, nothing scrolls.
                for (var i = 0; i < this.vm.Segments.Count; i++)
                {
                    if (this.vm.Segments[i].N == n)
                    {
                        this.segments.ScrollIntoView(i);
                        break;
                    }
                }
            },
            DispatcherPriority.Background);
    }
}
