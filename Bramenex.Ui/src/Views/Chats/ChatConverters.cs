using Avalonia.Data.Converters;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Chats;

/// <summary>
/// View-level convenience converters that map non-data-bound UI states (a tool or step icon name, a
/// boolean-to-icon, etc.) into something XAML can apply without per-view code-behind.
/// </summary>
public static class ChatConverters
{
    /// <summary>
    /// Maps a tool or step icon string (e.g. "delete_file") to a Fluent <see cref="FASymbol"/> (e.g. <see cref="FASymbol.Delete"/>) for
    /// rendering a <see cref="FluentAvalonia.UI.Controls.FASymbolIcon"/> next to the item's label.
    /// </summary>
    public static readonly IValueConverter StepIcon = new FuncValueConverter<string, FASymbol>(icon => icon switch
    {
        "list_files" => FASymbol.Folder,
        "read_file" => FASymbol.Document,
        "write_file" => FASymbol.Save,
        "delete_file" => FASymbol.Delete,
        "move_file" => FASymbol.MoveToFolder,
        "web_search" => FASymbol.Find,
        "web_fetch" => FASymbol.Globe,
        "remember" or "forget" => FASymbol.Memo,
        "Connector" => FASymbol.Link,
        "Waiting" => FASymbol.Important,
        _ => FASymbol.Settings
    });

    /// <summary>Applies a 0.55 opacity to the target when <see langword="true"/>, otherwise full opacity.</summary>
    public static readonly IValueConverter Dim = new FuncValueConverter<bool, double>(dimmed => dimmed ? 0.55 : 1.0);

    /// <summary>Chevron / nav arrow <see cref="FluentAvalonia.UI.Controls.FASymbolIcon"/> symbol — <see cref="FASymbol.ChevronDown"/> when true (expanded), otherwise <see cref="FASymbol.ChevronRight"/>.</summary>
    public static readonly IValueConverter Chevron = new FuncValueConverter<bool, FASymbol>(open => open ? FASymbol.ChevronDown : FASymbol.ChevronRight);
}
