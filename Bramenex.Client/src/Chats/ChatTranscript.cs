using CommunityToolkit.Mvvm.ComponentModel;
using Bramenex.Client.Wire;

namespace Bramenex.Client.Chats;

/// <summary>
/// One chat message where the UI can see it: the bubble redraws, the line outline only when the
/// row it belongs in actually changes.
/// </summary>
public sealed partial class MessageItem : ObservableObject
{
    /// <summary>
    /// Raised only when a flag that shapes a row flips, not on every text change.
    /// </summary>
    private readonly Action outlineChanged;

    private bool hasText;
    private bool hasThinking;
    private bool hasTools;
    private bool hasWrote;

    /// <summary>
    /// Not part of Outline; counted so that a newly finished write, move or delete still raises
    /// outlineChanged and the file list is read again.
    /// </summary>
    private int fileCalls;

    internal MessageItem(Message m, Action outlineChanged)
    {
        Id = m.Id;
        Role = m.Role;
        Attachments = m.Attachments;
        Skills = m.Skills;
        Text = m.Text;
        Thinking = m.Thinking;
        ToolCalls = m.ToolCalls;
        Usage = m.Usage;
        this.outlineChanged = outlineChanged;
    }

    public string Id { get; }
    public MessageRole Role { get; }
    public IReadOnlyList<Attachment> Attachments { get; }
    public IReadOnlyList<SkillRef> Skills { get; }

    [ObservableProperty] public partial string? Text { get; set; }
    [ObservableProperty] public partial string? Thinking { get; set; }
    [ObservableProperty] public partial IReadOnlyList<ToolCall> ToolCalls { get; set; }
    [ObservableProperty] public partial MessageUsage? Usage { get; set; }

    /// <summary>Whether the message currently has visible text.</summary>
    public bool HasText => hasText;

    /// <summary>Same, for the reasoning row.</summary>
    public bool HasThinking => hasThinking;

    /// <summary>The clock tick that last touched this message.</summary>
    internal int Touched { get; set; }

    public Outline Outline => new(Id, Role, hasThinking, hasText, hasTools, hasWrote);

    /// <summary>Raises the outline only when something that draws a row actually changed.</summary>
    private void Flip(ref bool flag, bool now)
    {
        if (flag == now)
        {
            return;
        }

        flag = now;
        outlineChanged?.Invoke();
    }

    /// <summary>Takes in a new state of the same message without swapping the object out.</summary>
    internal void Update(Message m)
    {
        if (Text != m.Text)
        {
            Text = m.Text;
        }

        if (Thinking != m.Thinking)
        {
            Thinking = m.Thinking;
        }

        // Compares contents, so a fresh list holding the same calls neither notifies nor recounts.
        if (!ToolCalls.SequenceEqual(m.ToolCalls))
        {
            ToolCalls = m.ToolCalls;
        }

        if (Usage != m.Usage)
        {
            Usage = m.Usage;
        }
    }

    /// <summary>
    /// Streaming into text that is already non-blank only redraws the bubble, because Flip sees no
    /// change.
    /// </summary>
    partial void OnTextChanged(string? value) => Flip(ref hasText, !ChatRules.Blank(value));

    partial void OnThinkingChanged(string? value)
        => Flip(ref hasThinking, !ChatRules.Blank(value));

    partial void OnToolCallsChanged(IReadOnlyList<ToolCall> value)
    {
        bool any = value.Count > 0;
        bool wrote = value.Any(c => FileRules.IsDone(c, "write_file"));
        int moved = value.Count(
            c => FileRules.IsDone(c, "write_file")
                || FileRules.IsDone(c, "move_file")
                || FileRules.IsDone(c, "delete_file"));

        // Nothing that draws a row or counts a file moved, so the outline stays quiet.
        if (any == hasTools && wrote == hasWrote && moved == fileCalls)
        {
            return;
        }

        hasTools = any;
        hasWrote = wrote;
        fileCalls = moved;
        outlineChanged?.Invoke();
    }
}

/// <summary>
/// A chat's messages as the visible list; the bubbles themselves are content bindings, so
/// reopening the chat rebuilds only what it needs.
/// </summary>
public sealed partial class ChatTranscript : ObservableObject
{
    private readonly List<MessageItem> messages = [];

    /// <summary>
    /// Stream pieces that arrive while a load runs, in arrival order, tagged by message id and by
    /// text or reasoning.
    /// </summary>
    private readonly List<(string Id, bool Thinking, string Piece)> held = [];

    /// <summary>
    /// Loads in flight; streaming is held while this is above zero.
    /// </summary>
    private int loads;

    public IReadOnlyList<MessageItem> Messages => messages;

    [ObservableProperty]
    public partial string? Error { get; set; }

    [ObservableProperty] public partial string? ErrorCode { get; set; }

    [ObservableProperty]
    public partial bool Loaded { get; set; }

    /// <summary>The load gave up; the view's retry arms on this edge, not while Loaded stays false.</summary>
    internal bool LoadFailed { get; set; }

    /// <summary>Rows changed; the chat view redoes its outline.</summary>
    public event Action? Changed;

    /// <summary>Every change, to the text as much as to the shape; the one thing the jump tracks.</summary>
    public int Clock { get; private set; }

    /// <summary>The row outline the transcript draws: an empty turn keeps no row of its own.</summary>
    public IReadOnlyList<TranscriptRow> Rows => RowsWhile(false);

    /// <summary>The row outline, with the turn still being sent asked to count as working.</summary>
    public IReadOnlyList<TranscriptRow> RowsWhile(bool running)
        => ChatRules.Rows(messages.Select(m => m.Outline), running);

    [ObservableProperty]
    public partial PreviewTarget? Preview { get; private set; }

    [ObservableProperty] public partial bool PreviewOpen { get; set; }

    /// <summary>The person with their own hands on it decides whether it is shown.</summary>
    public bool PreviewClosedByPerson { get; set; }

    [ObservableProperty] public partial int PreviewStamp { get; private set; }

    /// <summary>Where the shown file has been saved; cleared when it is a different file.</summary>
    [ObservableProperty] public partial string? SavedIn { get; set; }

    /// <summary>Every file the chat has handled.</summary>
    public IReadOnlyList<ChatFile> Files => FileRules.ChatFiles(
        messages.Select(m => (m.Role, m.Attachments, m.ToolCalls)));

    public HashSet<string> OpenSteps { get; } = [];

    public void Show(PreviewTarget target)
    {
        if (Preview != target)
        {
            SavedIn = null;
        }

        Preview = target;
    }

    public void SetError(string? text, string? code = null)
    {
        Error = text;
        // Clearing the text also clears the code, so a stale code never outlives its message.
        ErrorCode = text is null ? null : code;
    }

    private MessageItem Item(Message m) => new(m, () => Changed?.Invoke());

    /// <summary>Called before the reads begin, and the opening's own message goes in while they run.</summary>
    public int BeginLoad()
    {
        // The returned clock is the `since` for Replace; items touched after it keep their live
        // state over the snapshot.
        loads++;
        return Clock;
    }

    /// <summary>Ends the load; text that came in meanwhile belongs with the messages, not behind them.</summary>
    public void EndLoad()
    {
        // Floors at zero, so a stray EndLoad, or one after Replace has already closed the load,
        // cannot go negative.
        if (loads > 0)
        {
            loads--;
        }

        if (loads > 0)
        {
            return;
        }

        // Copied before clearing; with loads at zero, Stream applies each piece straight away.
        var flushed = held.ToList();
        held.Clear();
        foreach (var (id, thinking, text) in flushed)
        {
            Stream(id, thinking, text);
        }
    }

    /// <summary>One message that came in over the stream; true when it is a file reaching disk.</summary>
    public bool Upsert(Message m)
    {
        // A whole message supersedes any pieces held for it.
        held.RemoveAll(p => p.Id == m.Id);

        Clock++;
        var existing = messages.FirstOrDefault(x => x.Id == m.Id);
        // Writes already done before this update, so re-delivering the same message returns false
        // and opens no preview.
        var before = existing?.ToolCalls.Where(c => FileRules.IsDone(c, "write_file"))
            .Select(c => c.Id).ToHashSet() ?? [];
        if (existing is null)
        {
            existing = Item(m);
            messages.Add(existing);
            existing.Touched = Clock;
            Changed?.Invoke();
        }
        else
        {
            existing.Update(m);
            existing.Touched = Clock;
        }

        var wrote = existing.ToolCalls.LastOrDefault(
            c => FileRules.IsDone(c, "write_file") && !before.Contains(c.Id));
        if (wrote is null)
        {
            return false;
        }

        Show(new PreviewTarget(wrote.Path));
        PreviewStamp++;
        // Cleared even when the same path is written again, since Show keeps SavedIn for an equal
        // target.
        SavedIn = null;
        return true;
    }

    public void Append(string text, string messageId) => Stream(messageId, false, text);

    public void AppendThinking(string text, string messageId) => Stream(messageId, true, text);

    private void Stream(string messageId, bool thinking, string text)
    {
        if (loads > 0)
        {
            held.Add((messageId, thinking, text));
            return;
        }

        // Pieces for an id not in the list are dropped.
        var message = messages.LastOrDefault(m => m.Id == messageId);
        if (message is null)
        {
            return;
        }

        Clock++;
        if (thinking)
        {
            // A null string plus the piece is just the piece.
            message.Thinking += text;
        }
        else
        {
            message.Text += text;
        }

        message.Touched = Clock;
    }

    /// <summary>
    /// Reconciles a freshly-read snapshot against anything that arrived while the reads were
    /// running: text that overlaps the snapshot isn't applied twice, and text past it carries on.
    /// </summary>
    public void Replace(IReadOnlyList<Message> list, int since)
    {
        // Takes the first of any duplicate ids, where ToDictionary alone would throw.
        var old = messages.GroupBy(m => m.Id).ToDictionary(g => g.Key, g => g.First());
        var ids = list.Select(m => m.Id).ToHashSet();
        var fromSnapshot = new HashSet<string>();
        var merged = list.Select<Message, MessageItem>(
            m =>
            {
                if (old.TryGetValue(m.Id, out var keep) && keep.Touched > since)
                {
                    return keep;
                }

                // Only text taken from the snapshot can already hold the pieces held during the
                // load.
                fromSnapshot.Add(m.Id);
                if (keep is null)
                {
                    return Item(m);
                }

                keep.Update(m);
                return keep;
            }).Concat(messages.Where(m => m.Touched > since && !ids.Contains(m.Id))).ToList();
        messages.Clear();
        messages.AddRange(merged);

        // Replace closes one load itself.
        if (loads > 0)
        {
            loads--;
        }

        var flushed = held.ToList();
        held.Clear();
        // Grouped per message and channel so the overlap is measured against the right text;
        // arrival order holds within a group.
        foreach (var run in flushed.GroupBy(p => (p.Id, p.Thinking)))
        {
            var (id, thinking) = run.Key;
            var message = messages.LastOrDefault(m => m.Id == id);
            if (message is null)
            {
                continue;
            }

            var pieces = run.Select(p => p.Piece).ToList();
            var text = thinking ? message.Thinking : message.Text;
            int overlap = fromSnapshot.Contains(id) ? Overlap(text ?? "", pieces) : 0;
            var rest = string.Concat(pieces.Skip(overlap));
            if (rest.Length == 0)
            {
                continue;
            }

            Clock++;
            if (thinking)
            {
                message.Thinking = text + rest;
            }
            else
            {
                message.Text = text + rest;
            }

            message.Touched = Clock;
        }

        Changed?.Invoke();
    }

    /// <summary>Block boundaries don't move, so what the snapshot ends with arrived before it.</summary>
    private static int Overlap(string text, List<string> pieces)
    {
        // The most leading pieces whose joined text ends the snapshot. Example: text "Hello
        // world", pieces "lo ", "world", "!" give 2, so only "!" is appended.
        int length = 0, count = 0;
        for (int i = 1; i <= pieces.Count; i++)
        {
            length += pieces[i - 1].Length;
            if (length > text.Length)
            {
                // Longer than the text, so these pieces and any more cannot all lie inside it.
                break;
            }

            if (EndsWith(text, pieces, i, length))
            {
                count = i;
            }
        }

        return count;
    }

    private static bool EndsWith(string text, List<string> pieces, int count, int length)
    {
        // Never negative: Overlap stops before length passes the text's length.
        int start = text.Length - length;
        for (int i = 0; i < count; i++)
        {
            // Ordinal, so only exact characters match.
            if (string.CompareOrdinal(text, start, pieces[i], 0, pieces[i].Length) != 0)
            {
                return false;
            }

            start += pieces[i].Length;
        }

        return true;
    }
}
