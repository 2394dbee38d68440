using System.Linq;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace Bramenex.Ui.Views.Chats;

public sealed partial class ConversationView : UserControl
{
    public ConversationView()
    {
        InitializeComponent();
        // Loaded fires on every attach, so the flush and re-layout repeat each time the view is
        // shown again.
        Loaded += OnLoaded;
    }

    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        // Drain each element's queued work (effects + OnPropertyChanged handler) first. A manual
        // measure/arrange + layout-root invalidation alone does NOT invalidate each Border's
        // StyledProperty-effect render cache, which is what produces the round corners — without
        // this flush the first frame shows square bubbles until an unrelated invalidation runs.
        foreach (var b in this.GetVisualDescendants().OfType<Border>())
            b.FlushPendingUpdates();

        // Posted at Loaded priority rather than run inline, so the re-layout comes after this
        // handler and the flush above have returned.
        Dispatcher.UIThread.Post(() =>
        {
            // Reuses the last arranged size, so the forced pass keeps the current dimensions.
            var size = Bounds.Size;
            Measure(size);
            Arrange(new Avalonia.Rect(default, size));
            (VisualRoot as Layoutable)?.InvalidateMeasure();
            (VisualRoot as Layoutable)?.InvalidateArrange();
        }, DispatcherPriority.Loaded);
    }

    // Item template: a subdued, selectable line showing the item itself.
    private static Control BuildQuietLine() =>
        new SelectableTextBlock
        {
            Classes = { "quiet" },
            [!TextBlock.TextProperty] = new Binding(),
        };

    // Item template: an explanatory note showing the item itself.
    private static Control BuildExplainingLine() =>
        new TextBlock
        {
            Classes = { "explaining" },
            [!TextBlock.TextProperty] = new Binding(),
        };
}
