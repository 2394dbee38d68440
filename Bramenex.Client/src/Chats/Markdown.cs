/*
 * Turns chat text into MdBlock values and each block's text into MdInline runs. Blocks reads the
 * text line by line, keeping a pending paragraph, pending table rows and the open list item until
 * End flushes them, and passes each piece of text to Inlines. Inlines runs the recursive Parse,
 * which uses Emphasis and Link to find spans and re-parses their contents with the added style or
 * link. Join then merges neighbouring runs that match.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Bramenex.Client.Chats;

/// <summary>Chat transcripts as styled blocks: headings, lists, quotes, tables, fences.</summary>
public static partial class Markdown
{
    /// <summary>
    /// Above this many characters Blocks does no parsing and returns the whole text as one plain
    /// paragraph.
    /// </summary>
    public const int MaxLength = 200_000;
    /// <summary>
    /// Number of closing-delimiter candidates one Emphasis call checks before it gives up and the
    /// mark stays literal.
    /// </summary>
    private const int MaxCandidates = 64;
    /// <summary>
    /// Nesting limit for emphasis and link recursion in Parse; at this depth '*', '_' and link
    /// brackets are kept as literal characters.
    /// </summary>
    private const int MaxDepth = 8;
    private static readonly char[] LinkTextEnd = ['[', ']', '\n'];
    private static readonly char[] LinkUrlEnd = [')', '[', ' ', '\t', '\n'];

    public static IReadOnlyList<MdBlock> Blocks(string text, bool citations = false)
    {
        if (text.Length > MaxLength)
        {
            return [new MdBlock.Paragraph([new MdInline(text.Replace("\r\n", "\n"), InlineStyle.None)])];
        }

        // Pending state between lines: item is the inline list of the last list item, so indented
        // lines can be added to it; para holds paragraph lines and rows holds table rows.
        List<MdBlock> blocks = [];
        List<MdInline>? item = null;
        List<string> para = [];
        List<IReadOnlyList<IReadOnlyList<MdInline>>> rows = [];
        // Flushes the pending paragraph, then the pending table, and forgets the open list item.
        void End()
        {
            item = null;
            if (para.Count > 0)
            {
                blocks.Add(new MdBlock.Paragraph(Inlines(string.Join('\n', para), citations)));
            }
            if (rows.Count > 0)
            {
                blocks.Add(new MdBlock.Table(rows.ToList()));
            }
            para.Clear();
            rows.Clear();
        }

        StringBuilder? fence = null;
        foreach (string raw in text.Replace("\r\n", "\n").Split('\n'))
        {
            // Block tests use the trimmed line, but fenced code keeps the raw line with its
            // indentation.
            string line = raw.Trim();
            if (fence is not null)
            {
                // Any trimmed line that starts with ``` closes the fence, whatever follows it.
                if (line.StartsWith("```", StringComparison.Ordinal))
                {
                    blocks.Add(new MdBlock.Code(fence.ToString().TrimEnd('\n')));
                    fence = null;
                }
                else
                {
                    fence.Append(raw).Append('\n');
                }
                continue;
            }
            if (line.StartsWith("```", StringComparison.Ordinal))
            {
                // Any text after the opening ``` is dropped.
                End();
                fence = new StringBuilder();
                continue;
            }
            if (line.StartsWith('|'))
            {
                // A table line flushes only a pending paragraph, so consecutive rows collect; the
                // first non-table line flushes the table.
                if (para.Count > 0)
                {
                    End();
                }
                List<string> cells = line.Trim('|').Split('|').Select(c => c.Trim()).ToList();
                // A separator row such as |---|:-:| has only dashes and colons in every cell and
                // is dropped; a row with an empty cell is kept as data.
                bool rule = cells.All(c => c.Length > 0 && c.All(ch => ch == '-' || ch == ':'));
                if (!rule)
                {
                    rows.Add(cells.Select(c => Inlines(c, citations)).ToList());
                }
                continue;
            }
            if (rows.Count > 0)
            {
                End();
            }
            if (line.Length == 0) { End(); continue; }
            int hashes = line.TakeWhile(c => c == '#').Count();
            // One to six hashes followed by a space; '#######' or '#tag' fall through to paragraph
            // text.
            if (hashes is >= 1 and <= 6 && line.Length > hashes && line[hashes] == ' ')
            {
                End();
                blocks.Add(new MdBlock.Heading(hashes, Inlines(line[hashes..].Trim(), citations)));
            }
            else if (RulePattern().IsMatch(line))
            {
                // This is checked before the bullet test, so '---' or '***' becomes a rule, not a
                // list item.
                End();
                blocks.Add(new MdBlock.Rule());
            }
            else
            {
                // One level per two leading whitespace characters on the raw line, capped at 4:
                // six spaces give 3, and a single tab gives 0.
                int depth = Math.Min((raw.Length - raw.TrimStart().Length) / 2, 4);
                if (line.Length > 2 && line[0] is '*' or '+' or '-' && line[1] == ' ')
                {
                    End();
                    blocks.Add(new MdBlock.ListItem(depth, "•", item = Inlines(line[2..].Trim(), citations).ToList()));
                }
                else if (NumberPattern().Match(line) is { Success: true } number)
                {
                    End();
                    // The number is shown with '.' whatever was written, so '3)' shows as '3.'.
                    blocks.Add(new MdBlock.ListItem(depth, number.Groups[1].Value + ".",
                        item = Inlines(line[number.Length..].Trim(), citations).ToList()));
                }
                else if (line.StartsWith('>'))
                {
                    End();
                    // Each '>' line is its own Quote block; quote lines that follow each other are
                    // not merged.
                    blocks.Add(new MdBlock.Quote(Inlines(line[1..].Trim(), citations)));
                }
                else if (para.Count == 0 && depth > 0 && item is not null)
                {
                    // An indented line with no pending paragraph continues the last list item
                    // after a newline run; a blank line or a paragraph line ends this.
                    item.Add(new MdInline("\n", InlineStyle.None));
                    item.AddRange(Inlines(line, citations));
                }
                else
                {
                    item = null;
                    para.Add(line);
                }
            }
        }
        // An unclosed fence still yields a code block holding every line after its opening.
        if (fence is not null)
        {
            blocks.Add(new MdBlock.Code(fence.ToString().TrimEnd('\n')));
        }
        End();
        return blocks;
    }
    [GeneratedRegex(@"^(?:-{3,}|\*{3,}|_{3,})$")]
    private static partial Regex RulePattern();
    [GeneratedRegex(@"^(\d{1,4})[.)] ")]
    private static partial Regex NumberPattern();

    /// <summary>
    /// \G anchors the match at the index given to Match, so a marker counts only if it starts
    /// exactly at the bracket; six-digit numbers keep int.Parse in range.
    /// </summary>
    [GeneratedRegex(@"\G\[(\d{1,6}(?:,\s*\d{1,6})*)\]")]
    private static partial Regex CitationPattern();
    public static IReadOnlyList<MdInline> Inlines(string text, bool citations = false)
    {
        List<MdInline> output = [];
        Parse(text, InlineStyle.None, null, citations, output, 0);
        return Join(output);
    }
    private static void Parse(string s, InlineStyle style, string? link, bool citations, List<MdInline> output, int depth)
    {
        StringBuilder buf = new();
        // Emits the buffered text with this call's style and link before any span is added, so the
        // order is kept.
        void Flush()
        {
            if (buf.Length > 0)
            {
                output.Add(new MdInline(buf.ToString(), style, link));
            }
            buf.Clear();
        }
        for (int i = 0; i < s.Length;)
        {
            char c = s[i];
            // A backslash makes the next punctuation or symbol literal; before a letter, digit or
            // whitespace the backslash itself stays.
            if (c == '\\' && i + 1 < s.Length && !char.IsAsciiLetterOrDigit(s[i + 1]) && !char.IsWhiteSpace(s[i + 1]))
            {
                buf.Append(s[i + 1]);
                i += 2;
                continue;
            }
            if (c == '`')
            {
                int end = s.IndexOf('`', i + 1);
                // Needs a closing backtick and non-empty content; the span is not parsed further,
                // and an unmatched backtick stays literal.
                if (end > 0 && end > i + 1)
                {
                    Flush();
                    output.Add(new MdInline(s[(i + 1)..end], style | InlineStyle.Code, link));
                    i = end + 1;
                    continue;
                }
            }
            if ((c == '*' || c == '_') && depth < MaxDepth && Emphasis(s, i) is { } run)
            {
                Flush();
                // The inner text is parsed again with the run's style added, so italic text inside
                // bold gets both styles.
                Parse(run.Text, style | run.Style, link, citations, output, depth + 1);
                i = run.Next;
                continue;
            }
            // Inside link text link is set, so brackets there are never parsed as links or
            // citations.
            if (c == '[' && link is null)
            {
                // Checked before links: a marker like [1, 2] becomes one run that keeps its text,
                // has no link and carries the parsed numbers.
                if (citations && CitationPattern().Match(s, i) is { Success: true } marker)
                {
                    Flush();
                    List<int> sources = marker.Groups[1].Value.Split(',').Select(x => int.Parse(x.Trim(), CultureInfo.InvariantCulture)).ToList();
                    output.Add(new MdInline(marker.Value, style, null, sources));
                    i += marker.Length;
                    continue;
                }
                if (depth < MaxDepth && Link(s, i) is { } found)
                {
                    Flush();
                    // The label gets the url only when ChatRules.OpensLink accepts it; otherwise
                    // it keeps this call's styling with no link and the url is dropped.
                    Parse(found.Text, style, ChatRules.OpensLink(found.Url) ? found.Url : null,
                        citations, output, depth + 1);
                    i = found.Next;
                    continue;
                }
            }
            buf.Append(c);
            i++;
        }
        Flush();
    }
    /// <summary>Picks the delimiter that opens a run — whichever of `**`/`__`/`*`/`_` actually follows
    /// — and finds the matching close. Naive first-match would pair an asterisk run with the stray
    /// half of a `**` left over from reading a single `*`; an underscore run also refuses to open or
    /// close mid identifier, so `foo_bar_baz` stays flat. Without the 64-candidate cap an unterminated
    /// `*a*b*c*d*e*f*` would rescan the whole tail from every position — quadratic on untrusted text.</summary>
    private static (string Text, InlineStyle Style, int Next)? Emphasis(string s, int i)
    {
        char mark = s[i];
        int run = i + 1 < s.Length && s[i + 1] == mark ? 2 : 1;
        if (mark == '_' && i > 0 && char.IsLetterOrDigit(s[i - 1]))
        {
            return null;
        }
        int start = i + run;
        if (start >= s.Length || char.IsWhiteSpace(s[start]))
        {
            return null;
        }
        string delimiter = new(mark, run);
        int tries = 0;
        for (int close = s.IndexOf(delimiter, start + 1, StringComparison.Ordinal);
            close > 0 && tries++ < MaxCandidates;
            close = s.IndexOf(delimiter, close + 1, StringComparison.Ordinal))
        {
            if (char.IsWhiteSpace(s[close - 1]))
            {
                continue;
            }
            int next = close + run;
            // Example: in '*a **b** c*', the candidates at 3, 4, 6 and 7 are skipped because they
            // follow a space or touch another '*'; the one at 10 closes, giving Italic 'a **b** c'
            // with Next 11.
            if (run == 1 && ((next < s.Length && s[next] == mark) || s[close - 1] == mark))
            {
                continue;
            }
            if (mark == '_' && next < s.Length && char.IsLetterOrDigit(s[next]))
            {
                continue;
            }
            return (s[start..close], run == 2 ? InlineStyle.Bold : InlineStyle.Italic, next);
        }
        return null;
    }
    /// <summary>Resolves `[text](url)` from `text`: the label may not cross a bracket or newline, the
    /// url may not cross whitespace or open another link, and a closing `)` must follow immediately.</summary>
    private static (string Text, string Url, int Next)? Link(string s, int i)
    {
        int close = s.IndexOfAny(LinkTextEnd, i + 1);
        if (close < 0 || s[close] != ']' || close + 1 >= s.Length || s[close + 1] != '(')
        {
            return null;
        }
        int paren = s.IndexOfAny(LinkUrlEnd, close + 2);
        if (paren < 0 || s[paren] != ')')
        {
            return null;
        }
        string url = s[(close + 2)..paren];
        // Example: '[a](b)' at 0 finds ']' at 2 and ')' at 5, giving label 'a', url 'b' and Next
        // 6.
        return close <= i + 1 || url.Length == 0 ? null : (s[(i + 1)..close], url, paren + 1);
    }
    private static List<MdInline> Join(List<MdInline> parts)
    {
        List<MdInline> merged = [];
        StringBuilder text = new();
        foreach (MdInline part in parts)
        {
            // Runs merge only when style and link match and neither has Segments; the text
            // collects in the builder and is written back with 'with' once a different run starts.
            if (merged.Count > 0 && merged[^1] is { Style: var previousStyle, Link: var previousLink } && previousStyle == part.Style
                && previousLink == part.Link && merged[^1].Segments is null && part.Segments is null)
            {
                text.Append(part.Text);
                continue;
            }
            if (merged.Count > 0)
            {
                merged[^1] = merged[^1] with { Text = text.ToString() };
            }
            merged.Add(part);
            text.Clear().Append(part.Text);
        }
        if (merged.Count > 0)
        {
            merged[^1] = merged[^1] with { Text = text.ToString() };
        }
        return merged;
    }

    /// <summary>
    /// Drops styles and links; citation markers keep their bracket text.
    /// </summary>
    public static string Plain(IEnumerable<MdInline> inlines) => string.Concat(inlines.Select(i => i.Text));
}
