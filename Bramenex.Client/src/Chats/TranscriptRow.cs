namespace Bramenex.Client.Chats;

/// <summary>
/// One presentational row in the flat message list. The conversation itself is unchanged — these
/// are derived from the raw message list. Each variant is one kind of row (User / Text / Steps chip /
/// Files chip).
/// <para>
/// The common <c>Id</c> — a STABLE identity independent of step COUNT, so an expanding step chip keeps its
/// scroll anchor — is declared on the base and supplied by each variant.
/// </para>
/// </summary>
public abstract record TranscriptRow
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so these four variants are the
    /// whole set.
    /// </summary>
    private TranscriptRow()
    {
    }

    public abstract string Id { get; }

    /// <summary>
    /// A user message, by ID rather than by value. That keeps every row small and equality cheap.
    /// </summary>
    public sealed record User(string MessageId) : TranscriptRow
    {
        /// <summary>
        /// The kind prefix keeps ids apart when one message id backs several rows, e.g. "u:42" and
        /// "t:42".
        /// </summary>
        public override string Id => "u:" + MessageId;
    }

    /// <summary>An assistant message, by ID rather than value (see <see cref="User"/>).</summary>
    public sealed record Text(string MessageId) : TranscriptRow
    {
        public override string Id => "t:" + MessageId;
    }

    /// <summary>Consecutive step cards collapsed behind one chip. The ID is keyed on the FIRST step's message ID AND PART, not a per-step index and not the run size.</summary>
    public sealed record Steps(IReadOnlyList<StepRef> Refs) : TranscriptRow
    {
        /// <summary>
        /// Refs must hold at least one entry, or indexing throws. A Part equal to its type's
        /// default reads "thinking" and any other value "tools", so two runs opening in the same
        /// message still get different ids. For example, message "m1" with a default Part gives
        /// "s:m1:thinking".
        /// </summary>
        public override string Id => "s:" + Refs[0].MessageId + ":" + (Refs[0].Part == default ? "thinking" : "tools");
    }

    /// <summary>Consecutive artifact (<c>doc_create</c>) cards collapsed behind one "Files modified" chip. Keyed on the FIRST artifact's ID, like <see cref="Steps"/>.</summary>
    public sealed record Files(IReadOnlyList<string> MessageIds) : TranscriptRow
    {
        /// <summary>
        /// MessageIds must be non-empty, or indexing throws.
        /// </summary>
        public override string Id => "f:" + MessageIds[0];
    }
}

/// <summary>
/// The live verbs used to word a run's chip: the tense it reads while the run is unfinished, the tense it
/// reads once it finished (or where no single card ended it), and a Claude-style gerund <see cref="Plain"/>
/// to fall back on for phases whose <see cref="StepVerbs.Done"/> and <see cref="StepVerbs.Now"/> are
/// identical — the planning and writing phases, where reading "Planned" afterwards would say nothing.
/// </summary>
public readonly record struct StepVerbs(string Now, string Done, string Plain);

/// <summary>
/// One finished step's outcome — a bold HEADING and the text written beneath it — shown when the user
/// expands the step chip.
/// </summary>
public sealed record StepResult(string Heading, string Text);

/// <summary>
/// One line of a memory chip's expanded popover, ready for the template: the body text plus the two
/// things a line can do. <see cref="Dimmed"/> makes it look RETRACTED. <see cref="Undo"/> marks a row
/// whose entry can still be rolled back. <see cref="EntryId"/> carries that ROW's own entry for the
/// undo — null on every other line.
/// </summary>
public sealed record MemoryLine(string Text, bool Dimmed, bool Undo = false, string? EntryId = null);
