using System.Windows.Input;

namespace Bramenex.Client.ViewModels.Chats;

/// <summary>One row of a menu, as it is drawn rather than as UIA says it.</summary>
public sealed record MenuRow(MenuRowKind Kind, string Title = "", string Detail = "", bool Checked = false, bool Enabled = true)
{
    /// <summary>
    /// Without a command the row cannot be chosen even when Enabled, as CanChoose needs both.
    /// </summary>
    public ICommand? Command { get; init; }
    public object? Parameter { get; init; }

    /// <summary>
    /// At most one of these three is true for a row, since each compares the same Kind.
    /// </summary>
    public bool IsItem => Kind == MenuRowKind.Item;
    public bool IsHeader => Kind == MenuRowKind.Header;
    public bool IsSeparator => Kind == MenuRowKind.Separator;

    // Whether the row carries a second line at all.
    public bool HasDetail => Detail.Length > 0;

    /// <summary>A row that is laid out in the menu but not acted on.</summary>
    public bool Inert { get; init; }

    // A disabled row, or one without a command, is not somewhere it makes sense to go.
    public bool CanChoose => Enabled && Command != null;

    /// <summary>Said in place of <see cref="Title"/> when spoken.</summary>
    public string? Spoken { get; init; }

    /// <summary>What the row is called when it is spoken or announced.</summary>
    public string SpokenName => Spoken ?? Title;
}
