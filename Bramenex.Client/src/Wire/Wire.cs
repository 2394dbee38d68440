using System.Collections.Generic;

namespace Bramenex.Client.Wire;

/// <summary>A routine: a scheduled recurring prompt run on a pinned agent.</summary>
public sealed record Routine
{
    /// <summary>
    /// The init accessor turns an explicit JSON null into "", and the initializer covers an absent
    /// key, so text properties never hold null. The other text properties follow the same rule.
    /// </summary>
    public string Id        { get; init => field = value ?? ""; } = "";
    public string Name      { get; init => field = value ?? ""; } = "";
    public string AgentId   { get; init => field = value ?? ""; } = "";
    public string Prompt    { get; init => field = value ?? ""; } = "";
    /// <summary>
    /// A null schedule becomes a default Schedule, so readers need no null check.
    /// </summary>
    public Schedule Schedule { get; init => field = value ?? new Schedule(); } = new();
    /// <summary>
    /// A payload that omits the flag yields an enabled routine.
    /// </summary>
    public bool Enabled     { get; init; } = true;
    /// <summary>Empty until the routine has run.</summary>
    public string LastRunAt { get; init => field = value ?? ""; } = "";
    /// <summary>The chat the last run wrote into.</summary>
    public string LastChatId { get; init => field = value ?? ""; } = "";
    /// <summary>The next scheduled run; empty when there is none.</summary>
    public string NextRunAt { get; init => field = value ?? ""; } = "";
}

/// <summary>A skill as the wire carries it. Source is "admin" (content mirrored from the
/// catalog) or "local" (user-made).</summary>
public sealed record Skill
{
    public string Id          { get; init => field = value ?? ""; } = "";
    public string Source      { get; init => field = value ?? ""; } = "";
    public string Name        { get; init => field = value ?? ""; } = "";
    public string Title       { get; init => field = value ?? ""; } = "";
    public string Description { get; init => field = value ?? ""; } = "";
    public string Body        { get; init => field = value ?? ""; } = "";
    public string Sha256      { get; init => field = value ?? ""; } = "";
    public string Author      { get; init => field = value ?? ""; } = "";
    public string UpdatedAt   { get; init => field = value ?? ""; } = "";
    /// <summary>The named skill this one collides with; empty when there is none.</summary>
    public string ConflictOf  { get; init => field = value ?? ""; } = "";
    /// <summary>
    /// When absent, this defaults to false, so the skill counts as on.
    /// </summary>
    public bool Off           { get; init; }
}

/// <summary>The catalog sync state of an agent's skills: "off" until syncing is turned on;
/// "failed" carries an error.</summary>
public sealed record SkillSync
{
    /// <summary>
    /// A null or missing state falls back to "off" rather than "", matching the state that means
    /// syncing has not been turned on.
    /// </summary>
    public string State     { get; init => field = value ?? "off"; } = "off";
    public string SyncedAt  { get; init => field = value ?? ""; } = "";
    public WireError? Error { get; init; }
}

/// <summary>One memory entry as the wire carries it.</summary>
public sealed record MemoryEntry
{
    public string Id        { get; init => field = value ?? ""; } = "";
    public string Text      { get; init => field = value ?? ""; } = "";
    public string CreatedAt { get; init => field = value ?? ""; } = "";
}

/// <summary>The agent memory surface: per-agent notes, limited to Max entries of
/// MaxLength characters.</summary>
public sealed record Memory
{
    public bool Enabled                    { get; init; }
    public int Max                         { get; init; }
    public int MaxLength                   { get; init; }
    /// <summary>
    /// Every assigned list goes through ValueList.Of. A missing key keeps the shared empty list.
    /// </summary>
    public IReadOnlyList<MemoryEntry> Entries { get; init => field = ValueList.Of<MemoryEntry>(value); } = ValueList<MemoryEntry>.Empty;
}

/// <summary>A model picker entry: one model on one connection. &lt;c&gt;Wire&lt;/c&gt; names the
/// provider protocol. &lt;c&gt;Effort&lt;/c&gt; whether a reasoning-effort dial applies. &lt;c&gt;Cost&lt;/c&gt; is
/// price text or null. &lt;c&gt;Recommended&lt;/c&gt; flags
/// suggested starting points — a UI hint, not a constraint.</summary>
public sealed record ModelInfo
{
    public string Id           { get; init => field = value ?? ""; } = "";
    public string Name         { get; init => field = value ?? ""; } = "";
    public string ConnectionId { get; init => field = value ?? ""; } = "";
    public string Wire         { get; init => field = value ?? ""; } = "";
    public bool Effort         { get; init; }
    public string Description  { get; init => field = value ?? ""; } = "";
    /// <summary>
    /// Unlike the other text fields, null is kept here: it means there is no price text.
    /// </summary>
    public string? Cost        { get; init; }
    public bool Recommended    { get; init; }
}
