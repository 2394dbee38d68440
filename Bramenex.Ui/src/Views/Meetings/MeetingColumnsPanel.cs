using Avalonia;
using Avalonia.Controls;
using Bramenex.Client.Meetings;

namespace Bramenex.Ui.Views.Meetings;

/// <summary>
/// The columns of a meeting's review and done screens: the cards (first child), a divider
/// (second) and the transcript (third), side by side as <see cref="MeetingLayout.Columns"/>
/// shares the width out. A hidden transcript leaves the cards the whole width.
/// </summary>
public sealed class MeetingColumnsPanel : Panel
{
    private (double Left, double Transcript) Widths(double width) =>
        MeetingLayout.Columns(width, Children.Count > 2 && Children[2].IsVisible);

    protected override Size MeasureOverride(Size availableSize)
    {
        var width = double.IsInfinity(availableSize.Width) ? 1000 : availableSize.Width;
        var (left, text) = Widths(width);
        var height = 0d;
        for (var i = 0; i < Children.Count; i++)
        {
            var w = i switch { 0 => left, 1 => text > 0 ? MeetingLayout.Divider : 0, 2 => text, _ => 0 };
            Children[i].Measure(new Size(w, availableSize.Height));
            height = Math.Max(height, Children[i].DesiredSize.Height);
        }
        return new Size(width, double.IsInfinity(availableSize.Height) ? height : availableSize.Height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var (left, text) = Widths(finalSize.Width);
        var divider = text > 0 ? MeetingLayout.Divider : 0;
        for (var i = 0; i < Children.Count; i++)
        {
            var rect = i switch
            {
                0 => new Rect(0, 0, left, finalSize.Height),
                1 => new Rect(left, 0, divider, finalSize.Height),
                2 => new Rect(left + divider, 0, text, finalSize.Height),
                _ => default,
            };
            Children[i].Arrange(rect);
        }
        return finalSize;
    }
}
