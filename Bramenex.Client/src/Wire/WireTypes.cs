using System.Text.Json;

namespace Bramenex.Client.Wire;

/// <summary><c>{ "error": "&lt;DOMAIN&gt;: …" }</c></summary>
public sealed record ErrorEnvelope(string Error);

/// <summary>CoreState.</summary>
public sealed record CoreState(
    IReadOnlyList<Connection> Connections,
    IReadOnlyList<Connector> Connectors,
    IReadOnlyList<Agent> Agents,
    IReadOnlyList<Chat> Chats,
    IReadOnlyList<Routine> Routines,
    IReadOnlyList<Skill> Skills,
    SkillSync SkillSync,
    IReadOnlyList<Meeting> Meetings,
    IReadOnlyList<MeetingTemplate> MeetingTemplates,
    MeetingSettings MeetingSettings,
    Speech Speech,
    string DefaultModel,
    Team Team);
