namespace Bramenex.Client.Chats;

/// <summary>
/// A styled run of text within a block. <paramref name="Text"/> holds the already
/// HTML-entity-decoded display text, <paramref name="Style"/> which markdown emphasis wraps
/// it, <paramref name="Link"/> the target of a markdown link (possibly empty when the target
/// was a bare autolink), and <paramref name="Segments"/> the run length of each soft-break-
/// separated chunk when the run spans more than one source line (a multi-line quotation).
/// Segments is null for a run that stays on one line, so the common case adds nothing.
/// </summary>
public sealed record MdInline(string Text, InlineStyle Style = InlineStyle.None,
                              string? Link = null, IReadOnlyList<int>? Segments = null);
