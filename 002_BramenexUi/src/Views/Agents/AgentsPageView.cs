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

namespace Bramenex.Ui.Views.Agents;

public sealed partial class AgentsPageView : UserControl
{
    /// <summary>
    /// Each use builds a fresh WrapPanel, because one panel instance can only have one parent.
    /// </summary>
    private static readonly FuncTemplate<Panel?> AgentsItemsPanel = new(() =>
    {
        var panel = new WrapPanel();
        // Template priority lets styles or local values override these 16-pixel gaps.
        panel.SetValue(WrapPanel.ItemSpacingProperty, 16d, BindingPriority.Template);
        panel.SetValue(WrapPanel.LineSpacingProperty, 16d, BindingPriority.Template);
        return panel;
    });
}
