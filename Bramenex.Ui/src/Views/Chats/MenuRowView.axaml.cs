using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;

namespace Bramenex.Ui.Views.Chats;

/// <summary>
/// One row of a popup menu: a separator, a section header, or a <see cref="Button"/> entry with an
/// optional check mark, a title and a description. The entry runs its bound <c>Command</c>; clicking
/// it also closes the popup the row sits in.
/// </summary>
public sealed partial class MenuRowView : UserControl
{
    public MenuRowView()
    {
        AvaloniaXamlLoader.Load(this);
        // Fails at construction if the markup has no button named Entry.
        var entry = this.FindControl<Button>("Entry") ?? throw new InvalidOperationException("Entry");
        entry.Click += (_, _) =>
        {
            // Close the popup this row sits in.
            var popup = this.FindLogicalAncestorOfType<Popup>();
            // Posting defers the close until this click, including its bound command, has
            // finished. A row outside any popup closes nothing.
            if (popup != null)
                Dispatcher.UIThread.Post(popup.Close);
        };
    }
}
