using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Bramenex.Client.ViewModels.Chats;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Chats;

/// <summary>The composer's menu strip — a flyout per <see cref="ComposerMenu"/>, laid out in
/// a <see cref="WrapPanel"/> (it wraps onto a second line when the panel width runs out, and a
/// hidden menu drops out, pulling the rest up).</summary>
public sealed partial class ComposerMenusView : UserControl
{
    public ComposerMenusView()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>Tells a menu it's opening so it can fetch its options on demand, and closes the
    /// flyout if the menu becomes disabled while it's open.</summary>
    private void OnMenuOpened(object? sender, EventArgs e)
    {
        // Anything without a ComposerMenu behind its target is ignored.
        if (sender is not Flyout { Target: Control target } flyout || target.DataContext is not ComposerMenu menu)
            return;

        // Not awaited, so the flyout shows without waiting for the menu's load.
        menu.OpenedAsync();
        // Subscribed on every open and detached again on close, so reopening never stacks handlers
        // or leaves the menu holding onto this flyout.
        menu.PropertyChanged += OnMenuChanged;
        flyout.Closed += OnMenuClosed;

        void OnMenuChanged(object? s, System.ComponentModel.PropertyChangedEventArgs p)
        {
            // Only IsEnabled turning false hides the flyout; other property changes are ignored.
            if (p.PropertyName == nameof(ComposerMenu.IsEnabled) && !menu.IsEnabled)
                flyout.Hide();
        }

        void OnMenuClosed(object? s, EventArgs a)
        {
            menu.PropertyChanged -= OnMenuChanged;
            flyout.Closed -= OnMenuClosed;
        }
    }

    /// <summary>A menu's icon key as the <see cref="FASymbolIcon"/>'s <see cref="FASymbol"/>.</summary>
    public static readonly IValueConverter MenuIcon = new FuncValueConverter<string?, FASymbol>(icon => icon switch
    {
        "Folder" => FASymbol.Folder,
        "Mode" => FASymbol.Permissions,
        "ModeAuto" => FASymbol.Admin,
        "Connectors" => FASymbol.Link,
        "Skills" => FASymbol.Library,
        _ => FASymbol.Settings
    });
}
