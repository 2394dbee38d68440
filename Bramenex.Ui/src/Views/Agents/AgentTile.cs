using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace Bramenex.Ui.Views.Agents;

/// <summary>
/// An agent's tile: a rounded square of Side pixels in the agent's hue with the first letter of
/// its name; the built-in agent shows a sparkle instead.
/// </summary>
public sealed class AgentTile : Control
{
    public static readonly StyledProperty<int> HueProperty =
        AvaloniaProperty.Register<AgentTile, int>(nameof(Hue));

    public static readonly StyledProperty<string?> LetterProperty =
        AvaloniaProperty.Register<AgentTile, string?>(nameof(Letter));

    public static readonly StyledProperty<bool> IsBuiltinProperty =
        AvaloniaProperty.Register<AgentTile, bool>(nameof(IsBuiltin));

    public static readonly StyledProperty<double> SideProperty =
        AvaloniaProperty.Register<AgentTile, double>(nameof(Side), 40d);

    static AgentTile()
    {
        AffectsRender<AgentTile>(HueProperty, LetterProperty, IsBuiltinProperty, SideProperty);
        AffectsMeasure<AgentTile>(SideProperty);
    }

    /// <summary>Degrees, 0-359.</summary>
    public int Hue { get => GetValue(HueProperty); set => SetValue(HueProperty, value); }

    public string? Letter { get => GetValue(LetterProperty); set => SetValue(LetterProperty, value); }

    public bool IsBuiltin { get => GetValue(IsBuiltinProperty); set => SetValue(IsBuiltinProperty, value); }

    public double Side { get => GetValue(SideProperty); set => SetValue(SideProperty, value); }

    protected override Size MeasureOverride(Size availableSize) => new(Side, Side);

    public override void Render(DrawingContext context)
    {
        var side = Side;
        var fill = new SolidColorBrush(new HslColor(1, Hue, 0.5, 0.48).ToRgb());
        context.DrawRectangle(fill, null, new RoundedRect(new Rect(0, 0, side, side), side / 4));
        var text = new FormattedText(IsBuiltin ? "✦" : Letter ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            new Typeface(FontFamily.Default, FontStyle.Normal, FontWeight.SemiBold), side * 0.45, Brushes.White);
        context.DrawText(text, new Point((side - text.Width) / 2, (side - text.Height) / 2));
    }
}
