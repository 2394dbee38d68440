namespace Bramenex.Client.Chats;

/// <summary>One block-level element of a parsed assistant message.</summary>
public abstract record MdBlock
{
    /// <summary>
    /// Private so only the nested records can derive from MdBlock, which keeps the set of block
    /// kinds closed and lets a switch over them cover every case.
    /// </summary>
    private MdBlock()
    {
    }

    /// <summary>An ATX heading (<c># ...</c> .. <c>###### ...</c>); <paramref name="Level"/> is 1-6.</summary>
    public sealed record Heading(int Level, IReadOnlyList<MdInline> Inlines) : MdBlock;

    /// <summary>A run of prose: consecutive text lines coalesced into one flow of inlines.</summary>
    public sealed record Paragraph(IReadOnlyList<MdInline> Inlines) : MdBlock;

    /// <summary>One bulleted/numbered list entry; <paramref name="Depth"/> is the indent level, 0 at the top.</summary>
    public sealed record ListItem(int Depth, string? Marker, IReadOnlyList<MdInline> Inlines) : MdBlock;

    /// <summary>One blockquote line (<c>&gt; ...</c>).</summary>
    public sealed record Quote(IReadOnlyList<MdInline> Inlines) : MdBlock;

    /// <summary>A fenced code block, kept verbatim (no in-block markup).</summary>
    public sealed record Code(string Text) : MdBlock;

    /// <summary>
    /// A pipe table. <see cref="Rows"/> is row-major: index 0 is the header row and each cell
    /// holds parsed inlines. Every row carries the same column count as the separator row.
    /// </summary>
    public sealed record Table(IReadOnlyList<IReadOnlyList<IReadOnlyList<MdInline>>> Rows) : MdBlock;

    /// <summary>
    /// A divider line. It holds no data, so any two instances compare equal under record equality.
    /// </summary>
    public sealed record Rule : MdBlock;
}
