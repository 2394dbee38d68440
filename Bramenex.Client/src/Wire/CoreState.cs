using Bramenex.Client.Wire.Validation;
using System.Text.Json.Serialization;
namespace Bramenex.Client.Wire;

/// <summary>The whole state Core pushes — the wire's `state` event. A frozen record;
/// <see cref="DefaultModel"/> is "" when none is given.</summary>
/// <remarks>Init-only collection props, not constructor params; a missing list
/// reads as empty.</remarks>
public sealed record CoreState
{
    /// <summary>Structure and metadata for every connection. An empty list when
    /// none arrive, which the client treats as "no connections".</summary>
    [JsonConverter(typeof(ValueListConverter<Connection>))]
    public IReadOnlyList<Connection> Connections { get; init => field = ValueList.Of(value); } = ValueList<Connection>.Empty;

    /// <summary>Every server, famous or custom; empty when none arrive.</summary>
    [JsonConverter(typeof(ValueListConverter<Connector>))]
    public IReadOnlyList<Connector> Connectors { get; init => field = ValueList.Of(value); } = ValueList<Connector>.Empty;

    /// <summary>Every agent; empty when none arrive.</summary>
    [JsonConverter(typeof(ValueListConverter<Agent>))]
    public IReadOnlyList<Agent> Agents { get; init => field = ValueList.Of(value); } = ValueList<Agent>.Empty;
    /// <summary>Every chat; empty when none arrive.</summary>
    [JsonConverter(typeof(ValueListConverter<Chat>))]
    public IReadOnlyList<Chat> Chats { get; init => field = ValueList.Of(value); } = ValueList<Chat>.Empty;
    /// <summary>Every routine; empty when none arrive.</summary>
    [JsonConverter(typeof(ValueListConverter<Routine>))]
    public IReadOnlyList<Routine> Routines { get; init => field = ValueList.Of(value); } = ValueList<Routine>.Empty;
    /// <summary>Every skill; empty when none arrive.</summary>
    [JsonConverter(typeof(ValueListConverter<Skill>))]
    public IReadOnlyList<Skill> Skills { get; init => field = ValueList.Of(value); } = ValueList<Skill>.Empty;
    /// <summary>
    /// An absent or null SkillSync becomes a fresh default instance owned by this record, so
    /// readers never null-check it. The initializer covers a missing property, the setter covers an
    /// explicit null.
    /// </summary>
    public SkillSync SkillSync { get; init => field = value ?? new(); } = new();

    /// <summary>Every meeting; empty when none arrive.</summary>
    [JsonConverter(typeof(ValueListConverter<Meeting>))]
    public IReadOnlyList<Meeting> Meetings { get; init => field = ValueList.Of(value); } = ValueList<Meeting>.Empty;

    /// <summary>Every meeting template; empty when none arrive.</summary>
    [JsonConverter(typeof(ValueListConverter<MeetingTemplate>))]
    public IReadOnlyList<MeetingTemplate> MeetingTemplates { get; init => field = ValueList.Of(value); } = ValueList<MeetingTemplate>.Empty;

    /// <summary>
    /// Same rule as SkillSync: both a missing and a null MeetingSettings read as a default
    /// instance, never null.
    /// </summary>
    public MeetingSettings MeetingSettings { get; init => field = value ?? new(); } = new();

    /// <summary>Dictation's state, pushed inside every state event. Defaults (when absent)
    /// find speech unavailable.</summary>
    public Speech Speech { get; init => field = value ?? new() { Status = SpeechStatus.Unavailable }; } = new() { Status = SpeechStatus.Unavailable };

    /// <summary>
    /// "" is the only "no default model" value, since null collapses to it. Test for an empty
    /// string, not null; unlike Team, this is never null.
    /// </summary>
    public string DefaultModel { get; init => field = value ?? ""; } = "";
    /// <summary>The team snapshot; null when absent.</summary>
    public Team? Team { get; init; }
}
