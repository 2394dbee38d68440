using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Bramenex.Client.Wire;

/// <summary>A meeting as carried on the wire.</summary>
public sealed record Meeting
{
    /// <summary>UUID.</summary>
    public string Id { get => field; init => field = value ?? ""; } = "";
    /// <summary>
    /// A null title from the wire becomes an empty string, so display code never sees null.
    /// </summary>
    public string Title { get => field; init => field = value ?? ""; } = "";
    /// <summary>
    /// This is a raw timestamp string that is never parsed here. Ordering or date maths on it is up
    /// to the reader, and a null becomes an empty string.
    /// </summary>
    public string CreatedAt { get => field; init => field = value ?? ""; } = "";
    /// <summary>
    /// This is kept unparsed like CreatedAt. Comparing it with CreatedAt only works if both carry
    /// the same format, which this type does not check.
    /// </summary>
    public string UpdatedAt { get => field; init => field = value ?? ""; } = "";
    /// <summary>
    /// Path of the markdown template, relative to the document root, for THIS
    /// meeting. Resolved at create from the body's <c>template_id</c>
    /// (the chosen catalog meeting doc, else the install default); carried on
    /// every view so a meeting's extraction schema is its OWN — never re-read
    /// from the settings default later. Empty reads "not chosen": render then
    /// falls back to the install default or the legacy structured prompt.
    /// </summary>
    public string Template { get => field; init => field = value ?? ""; } = "";
    /// <summary>
    /// Display name (basename) resolved at create time. Empty for meetings
    /// adopted from the home folder or nothing-yet — and for meetings the
    /// browser re-labels from the catalog's id→path map (a catalog id is a
    /// PATH; the Swift client resolves it client-side the same way).
    /// </summary>
    public string TemplateName { get => field; init => field = value ?? ""; } = "";
    /// <summary>
    /// The Ollama model that ran this meeting's extraction — resolved
    /// per REQUEST (this meeting's own model override, else the default) so a
    /// later default change never relabels an old meeting. Empty when nothing
    /// extracted yet (a legacy meeting's earliest pass).
    /// </summary>
    public string Model { get => field; init => field = value ?? ""; } = "";
    /// <summary>
    /// When the Host-enforced consent gate opened (ISO-8601; empty =
    /// unconsented). A meeting only transcribes once an explicit user
    /// action opens this gate — using the microphone IS the consent.
    /// </summary>
    public string ConsentAt { get => field; init => field = value ?? ""; } = "";
    /// <summary>
    /// When the member is absent, this holds the enum's default value. Working is derived from it,
    /// is JsonIgnore'd and never goes on the wire, so changing the in-flight states means editing
    /// Working rather than the payload.
    /// </summary>
    public MeetingStatus Status { get; init; }
    /// <summary>"the meeting is finished with": excluded from the browser's default list.</summary>
    public bool Checked { get; init; }
    /// <summary>Nullable; omitted when null.</summary>
    public WireError? Error { get; init; }
    /// <summary>
    /// Instant the FIRST of transcribe/summarize passes failed (ISO-8601, ''
    /// unset) — every later failure passes through, so the dates run earliest
    /// first (the "Stage failed, Date" error log). Cleared on
    /// consent/restage. Omitted on the wire when empty.
    /// </summary>
    public string FailedAt { get => field; init => field = value ?? ""; } = "";
    /// <summary>
    /// A null Audio on input is replaced with a fresh MeetingAudio, so this property never reads as
    /// null and callers can use it without a null check.
    /// </summary>
    public MeetingAudio Audio { get => field; init => field = value ?? new(); } = new();
    /// <summary>
    /// When the member is absent, the initializer leaves the shared empty list, so an untouched
    /// meeting reports zero speakers rather than null.
    /// </summary>
    public IReadOnlyList<Speaker> Speakers { get => field; init => field = ValueList.Of(value); } = ValueList<Speaker>.Empty;
    /// <summary>Chronological; empty until transcribed.</summary>
    public IReadOnlyList<Segment> Transcript { get => field; init => field = ValueList.Of(value); } = ValueList<Segment>.Empty;
    /// <summary>Ordered as the template; shared by the OUTPUT and SOURCES columns.</summary>
    public IReadOnlyList<MeetingField> Fields { get => field; init => field = ValueList.Of(value); } = ValueList<MeetingField>.Empty;
    /// <summary>
    /// A null Summary is replaced with a fresh MeetingSummary, the same way Audio is, so an
    /// unsummarized meeting still gives a usable object rather than null.
    /// </summary>
    public MeetingSummary Summary { get => field; init => field = value ?? new(); } = new();
    /// <summary>
    /// The meeting-note markdown path, relative to the app's root folder: the
    /// meeting's own note when it has one, else the (berry-shared) default
    /// path. Empty = nothing to open — the solo+llama passive stop that wrote
    /// nothing. Machine-dependent pass-through, like the paths below.
    /// </summary>
    public string Output { get => field; init => field = value ?? ""; } = "";
    /// <summary>
    /// LLM-stage token accounting lines, one per completed transcribe /
    /// summarize pass — the wire SIBLING of the meeting-note
    /// file's <c>usage</c> line (which keeps only the LATEST pass per
    /// stage). Machine-dependent, like the paths — may absorb other
    /// clients' entries:
    /// <code>
    /// { "stage": "summarize", "model": "qwen3:8b", "at": "2026-12-16T10:00:00Z",
    ///   "duration_ms": 1200, "prompt_n": 812, "predicted_n": 240,
    ///   "prompt_per_second": 310, "predicted_per_second": 42 }
    /// </code>
    /// The four optional numbers are omitted when Ollama didn't report them;
    /// one malformed entry fails the whole list, exactly like <see cref="Speakers"/>.
    /// </summary>
    public IReadOnlyList<UsageEntry> Usage { get => field; init => field = ValueList.Of(value); } = ValueList<UsageEntry>.Empty;

    /// <summary>True while a transcribe/extract pass is in flight.</summary>
    [JsonIgnore] public bool Working => Status == MeetingStatus.Transcribing || Status == MeetingStatus.Extracting;
}

/// <summary>The host-advertised template catalog, as surfaced to clients.</summary>
public sealed record MeetingTemplate
{
    /// <summary>Echo this back in the create body's <c>template_id</c> field.</summary>
    public string Id { get => field; init => field = value ?? ""; } = "";
    /// <summary>Display name.</summary>
    public string Name { get => field; init => field = value ?? ""; } = "";
    /// <summary>Relative path, for display purposes.</summary>
    public string Path { get => field; init => field = value ?? ""; } = "";
    /// <summary>How many extractable fields the template resolves to (0 = none, use the legacy prompt).</summary>
    public int Fields { get; init; }
    /// <summary>True for the install default (also what an empty <c>template_id</c> resolves to); hosts set it on exactly one entry, documents-first.</summary>
    [JsonPropertyName("default")] public bool IsDefault { get; init; }
}

/// <summary>
/// User-default settings for future meetings. Template/model are
/// NOT here anymore — every meeting carries its own.
/// </summary>
public sealed record MeetingSettings
{
    /// <summary>
    /// Output folder, relative to the app's root folder (default "transcriptions").
    /// Also the path form the rest of the wire uses (e.g.
    /// <see cref="Meeting.Output"/>); clients that still hold a legacy absolute
    /// path strip the root prefix for display. Empty = not set.
    /// </summary>
    public string Folder { get => field; init => field = value ?? ""; } = "";
    /// <summary>What a meeting's .m4a + notes keep before reclaim (0, default = never).</summary>
    public int AudioRetentionDays { get; init; }
    /// <summary>Skip the meeting's own Speakers step? Stored, not yet honored.</summary>
    public bool OneSpeaker { get; init; }
    /// <summary>
    /// TRUE = draft first: confirm the extraction preview before it's written.
    /// FALSE = "Just Extract it" — the fields extract and save in one
    /// step, no preview. This is the SWITCH's meaning; its toggle label is its
    /// opposite's (the button offers where a tap leads).
    /// </summary>
    public bool Expert { get; init; }
    /// <summary>
    /// Show the live transcript preview while recording. Default ON —
    /// it's the feature; off is a per-user choice (e.g. their mic misleads the
    /// model). The preview is a floor-scoped STREAM, kept OUTSIDE the MEETING
    /// payload per the streaming-stats decision.
    /// </summary>
    public bool LivePreview { get; set; } = true;
}

/// <summary>
/// Speech-to-text setup state — the wire sibling of Swift's
/// <c>SpeechSetupStatus</c>, served at <c>GET /meetings/speech</c>. Every
/// member optional so absent/null JSON requests default (cards decode leniently).
/// </summary>
public sealed record Speech
{
    /// <summary>
    /// When the member is absent, this holds SpeechStatus's default value. Progress and Error are
    /// read against this value, since Progress is meaningful only while Downloading and Error is
    /// present only on Error.
    /// </summary>
    public SpeechStatus Status { get; init; }
    /// <summary>0….1, meaningful while Downloading.</summary>
    public double Progress { get; init; }
    /// <summary>Model bytes on disk (0 = none).</summary>
    public long Size { get; init; }
    /// <summary>Present when Error.</summary>
    public WireError? Error { get; init; }
}

/// <summary>
/// A structured wire error: a machine-readable irpc code plus a human
/// message. Sent flat on a MEETING payload, or wrapped on an HTTP error body.
/// </summary>
public sealed record WireError
{
    /// <summary>The irpc error code ("NOT_FOUND", "BAD_REQUEST", …).</summary>
    public string Code { get => field; init => field = value ?? ""; } = "";
    /// <summary>The human-readable message shown to the user.</summary>
    public string Message { get => field; init => field = value ?? ""; } = "";
}

/// <summary>The HTTP JSON error body (non-2xx): <c>{ "error": {...} }</c>.</summary>
public sealed record ErrorEnvelope
{
    /// <summary>
    /// This stays null when the body lacks an "error" member or sends it as null. Readers must
    /// check it before reaching Code or Message, because only WireError's own strings are made
    /// non-null.
    /// </summary>
    public WireError? Error { get; init; }
}
