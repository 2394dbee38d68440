namespace Bramenex.Client.Wire;

// ===========================================================================
// Meeting Scribe wire models — the platform-side view of an archived
// meeting. Null strings and lists written through the init accessors
// normalise to empty values (or the documented default).
// ===========================================================================

/// <summary>One entry in the audio-update history. <c>DeletedAt</c> stays
/// empty until the file is removed.</summary>
public sealed record MeetingAudio
{
    /// <summary>Path relative to the meetings directory.</summary>
    public string Path { get; init => field = value ?? ""; } = "";

    /// <summary>Duration of this revision in seconds.</summary>
    public double Seconds { get; init; }

    /// <summary>Tombstone timestamp set when the revision is removed.</summary>
    public string DeletedAt { get; init => field = value ?? ""; } = "";
}

/// <summary>One speaker in the meeting's <c>speakers</c> array.</summary>
public sealed record Speaker
{
    /// <summary>Cluster id like <c>"spk_0"</c>, <c>"spk_1"</c>, …
    /// Each segment's <c>Speaker</c> references one of these.</summary>
    public string Id { get; init => field = value ?? ""; } = "";

    /// <summary>Display name. May be a placeholder for un-identified
    /// speakers (e.g. "Speaker 0").</summary>
    public string Name { get; init => field = value ?? ""; } = "";

    /// <summary>Optional one-line role / context.</summary>
    public string Role { get; init => field = value ?? ""; } = "";
}

/// <summary>One transcript line, including the user-review fields.</summary>
public sealed record Segment
{
    /// <summary>Stable line id.</summary>
    public int N { get; init; }

    /// <summary>Audio offset in seconds from the recording's start.</summary>
    public double Start { get; init; }

    /// <summary>Audio offset in seconds, exclusive.</summary>
    public double End { get; init; }

    /// <summary>Speaker id reference (not the speaker's display name).</summary>
    public string Speaker { get; init => field = value ?? ""; } = "";

    /// <summary>The current transcript line.</summary>
    public string Text { get; init => field = value ?? ""; } = "";

    /// <summary>True when the transcription of this line is uncertain.</summary>
    public bool Unsure { get; init; }

    /// <summary>The original transcription preserved across user
    /// revisions.</summary>
    public string Original { get; init => field = value ?? ""; } = "";
}

/// <summary>One suggested artifact field (header slot like title / date /
/// topic / chair, or an agenda slot fill).</summary>
public sealed record MeetingField
{
    /// <summary>Field id, free-form string, e.g. <c>"title"</c>,
    /// <c>"date"</c>, <c>"topic"</c>, <c>"chair"</c> or
    /// <c>"slot:&lt;key&gt;"</c>.</summary>
    public string Id { get; init => field = value ?? ""; } = "";

    /// <summary>Display label shown for the field.</summary>
    public string Label { get; init => field = value ?? ""; } = "";

    /// <summary>Widget kind rendered for this field; defaults to
    /// <c>"text"</c>.</summary>
    public string Kind { get; init => field = value ?? "text"; } = "text";

    /// <summary>Available choices for single-pick fields; empty for other
    /// kinds.</summary>
    public IReadOnlyList<string> Options { get; init => field = ValueList.Of(value); }
        = ValueList<string>.Empty;

    /// <summary>Current value (or proposal). Empty when nothing was
    /// found.</summary>
    public string Value { get; init => field = value ?? ""; } = "";

    /// <summary>Transcript segment <c>n</c> values that evidenced
    /// this value.</summary>
    public IReadOnlyList<int> Evidence { get; init => field = ValueList.Of(value); }
        = ValueList<int>.Empty;

    /// <summary>Review state of the field; defaults to
    /// <c>"empty"</c>.</summary>
    public string State { get; init => field = value ?? "empty"; } = "empty";

    /// <summary>True once the value has been confirmed.</summary>
    public bool Confirmed { get; init; }

    /// <summary>For date fields only — the date format tag.</summary>
    public string Format { get; init => field = value ?? ""; } = "";
}

/// <summary>The short meeting summary, kept apart from the structured
/// fields because its lifecycle is independent.</summary>
public sealed record MeetingSummary
{
    /// <summary>Summary prose.</summary>
    public string Text { get; init => field = value ?? ""; } = "";

    /// <summary>Segment <c>n</c> values this summary is anchored
    /// to.</summary>
    public IReadOnlyList<int> Evidence { get; init => field = ValueList.Of(value); }
        = ValueList<int>.Empty;

    /// <summary>True once the summary has been confirmed.</summary>
    public bool Confirmed { get; init; }
}

/// <summary>One LLM step's usage for a session.</summary>
public sealed partial record UsageEntry
{
    /// <summary>Which LLM step produced this entry.</summary>
    public string Step { get; init => field = value ?? ""; } = "";

    /// <summary>Model id.</summary>
    public string Model { get; init => field = value ?? ""; } = "";

    /// <summary>Input tokens; <c>null</c> when no usage was reported.</summary>
    public long? InputTokens { get; init; }

    /// <summary>Output tokens; paired with <see cref="InputTokens"/>.</summary>
    public long? OutputTokens { get; init; }

    /// <summary>Wall-clock latency in ms.</summary>
    public long Ms { get; init; }

    /// <summary>When the call completed.</summary>
    public string At { get; init => field = value ?? ""; } = "";

    /// <summary>True when the call failed.</summary>
    public bool Failed { get; init; }
    /// <summary>True when the call reported any token count.</summary>
    public bool HasTokens => InputTokens is not null || OutputTokens is not null;
}
