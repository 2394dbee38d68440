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
    /// Maps a tool or step icon string (e.g. "delete_file") to a Fluent <see cref="Symbol"/> (e.g. <see cref="Symbol.Delete"/>) for
    /// rendering a <see cref="FluentAvalonia.UI.Controls.SymbolIcon"/> next to the item's label.
    /// </summary>
    public static readonly IValueConverter StepIcon = new FuncValueConverter<string, Symbol>(icon => icon switch
    {
        "list_files" => Symbol.Folder,
        "read_file" => Symbol.Document,
        "write_file" => Symbol.Save,
        "delete_file" => Symbol.Delete,
        "move_file" => Symbol.MoveToFolder,
        "web_search" => Symbol.Find,
        "web_fetch" => Symbol.Globe,
        "remember" or "forget" => (Symbol)0xF8015,
        "Connector" => Symbol.Link,
        "Waiting" => Symbol.Important,
        _ => Symbol.Settings
    });

    /// <summary>Applies a 0.55 opacity to the target when <see langword="true"/>, otherwise full opacity.</summary>
    public static readonly IValueConverter Dim = new FuncValueConverter<bool, double>(dimmed => dimmed ? 0.55 : 1.0);

    /// <summary>Chevron / nav arrow <see cref="FluentAvalonia.UI.Controls.SymbolIcon"/> symbol — <see cref="Symbol.ChevronDown"/> when true (expanded), otherwise <see cref="Symbol.ChevronRight"/>.</summary>
    public static readonly IValueConverter Chevron = new FuncValueConverter<bool, Symbol>(open => open ? Symbol.ChevronDown : Symbol.ChevronRight);
}
