namespace Bramenex.Client.Chats;

/// <summary>A run of rich text's weight.</summary>
[Flags]
public enum InlineStyle
{
    /// <summary>
    /// These are powers of two, so styles combine: Bold | Italic is 3.
    /// </summary>
    None = 0,
    Bold = 1,
    Italic = 2,
    /// <summary>Monospace.</summary>
    Code = 4
}
