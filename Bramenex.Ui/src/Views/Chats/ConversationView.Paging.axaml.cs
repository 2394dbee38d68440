/*
 * Connects the conversation view to theme, data-context, wheel, scroll and layout events. Theme
 * changes re-apply the owner accent and push fresh colors to registered consumers, while scroll,
 * grid-bounds and item changes all trigger CheckForPagingMore. The observed view model is kept in
 * a field so its PropertyChanged subscription can move when the data context changes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Chrome;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Bramenex.Client;
using Bramenex.Client.Authoring;
using Bramenex.Client.ViewModels.Chats;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Chats;

public sealed partial class ConversationView : UserControl
{
    private ConversationViewModel? _observedConversation;

    public ConversationView()
    {
        InitializeComponent();

        BooksTheme.ThemeChanged += ProjectColorsChanged;
        ActualThemeVariantChanged += ProjectColorsChanged;

        _chatDataGrid.DataContextChanged += (_, _) =>
        {
            // Detach from the previous view model first, or stale models would keep raising
            // ViewModelPropertyChanged.
            if (_observedConversation is ConversationViewModel oldViewModel)
                oldViewModel.PropertyChanged -= ViewModelPropertyChanged;
            _observedConversation = _chatDataGrid.DataContext as ConversationViewModel;
            if (_observedConversation is ConversationViewModel newViewModel)
                newViewModel.PropertyChanged += ViewModelPropertyChanged;
        };

        _chatDataGrid.PointerWheelChanged += (_, e) =>
        {
            if (_chatDataGrid.DataContext is ConversationViewModel viewModel)
            {
                // Scrolling down always applies; scrolling up only when content overflows or more
                // can load.
                if (e.Delta.Y < 0 || _grid.Bounds.Height > _scrollViewer.Bounds.Height || viewModel.HasMore)
                {
                    // Each wheel notch moves 40 units, clamped at zero: delta -1 at offset 100
                    // gives 140, delta 1 at offset 20 gives 0.
                    _scrollViewer.Offset = new Vector(0, Math.Max(0, _scrollViewer.Offset.Y - e.Delta.Y * 40));
                    e.Handled = true;
                }
            }
        };

        _scrollViewer.ScrollChanged += (_, _) => CheckForPagingMore();
        _grid.PropertyChanged += (_, e) =>
        {
            // Other property changes are ignored.
            if (e.Property == Control.BoundsProperty)
            {
                CheckForPagingMore();
                UpdateTranscriptLayout();
            }
        };

        _transcriptItems.ItemsChanged += (_, _) => CheckForPagingMore();
    }

    private void ProjectColorsChanged(object? snapshot, EventArgs args)
    {
        ApplyOwnerAccent();
        // Each key's callbacks all receive that key's current color.
        foreach (var usage in _projectColorUsage)
        {
            var color = BooksTheme.Color(usage.Key);
            foreach (var consumer in usage.Value)
                consumer(color);
        }
    }
}
