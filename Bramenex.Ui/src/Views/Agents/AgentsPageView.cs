/*
 * Builds pieces of the agents page in code: a shared items-panel template that wraps items into
 * rows with 16-pixel gaps, and page styles that turn Border elements with the pill class into
 * small rounded badges with 12-point text.
 */
#pragma warning disable CS0169, CS0414, CS0649
#nullable enable

using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Controls.Templates;
using global::Avalonia.Data;
using global::Avalonia.Input;
using global::Avalonia.Interactivity;
using global::Avalonia.Layout;
using global::Avalonia.Media;
using global::Avalonia.Media.Immutable;
using global::Avalonia.Styling;
using global::Avalonia.Markup.Xaml.MarkupExtensions;

namespace Bramenex.Ui.Views.Agents;

public sealed partial class AgentsPageView : UserControl
{
    /// <summary>
    /// The factory runs on each use of the template, so every host gets its own new WrapPanel
    /// instead of sharing one instance.
    /// </summary>
    private static readonly FuncTemplate<Panel?> AgentsItemsPanel = new(() =>
    {
        var panel = new WrapPanel();
        // Template priority lets a value set locally on the panel override these 16-pixel item and
        // line gaps.
        panel.SetValue(WrapPanel.ItemSpacingProperty, 16d, BindingPriority.Template);
        panel.SetValue(WrapPanel.LineSpacingProperty, 16d, BindingPriority.Template);
        return panel;
    });

    /// <summary>
    /// The page's own class over the shared theme: the small badge beside a name.
    /// </summary>
    private static Styles CreatePageStyles() => new()
    {
        new Style(x => x.OfType<Border>().Class("pill"))
        {
            // The background is looked up by key when the style applies, so a theme that redefines
            // BramenexAccentSoft recolours every badge; the second style reaches only a TextBlock
            // that is the border's direct child.
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("BramenexAccentSoft")),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(10)),
                new Setter(Border.PaddingProperty, new Thickness(8, 1)),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
            },
        },
        new Style(x => x.OfType<Border>().Class("pill").Child().OfType<TextBlock>())
        {
            Setters = { new Setter(TextBlock.FontSizeProperty, 12d) },
        },
    };
}
