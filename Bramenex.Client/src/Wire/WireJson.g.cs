using Bramenex.Client.Wire.Bodies;
using Bramenex.Client.Wire.EventData;
using Bramenex.Client.Wire.SettingsBodies;

namespace Bramenex.Client.Wire;

/// <summary>
/// Source-generated <c>System.Text.Json</c> metadata for every wire shape.
/// Using context-fixed serialization (instead of reflection) keeps the codec
/// trimmable and AOT-safe under .NET 10. Properties serialize in camelCase
/// exactly as the core emits them; null values are omitted, and
/// unknown properties are ignored so a newer core adding a field never breaks
/// an older client. Every type is generated so a nested use (a header inside a
/// <c>WireError</c>, a listed <c>Memory</c> inside a <c>ModelList</c>) resolves
/// even without a top-level call.
/// </summary>
[System.Text.Json.Serialization.JsonSourceGenerationOptions(
    PropertyNamingPolicy = System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
    NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.Strict,
    UnmappedMemberHandling = System.Text.Json.Serialization.JsonUnmappedMemberHandling.Skip)]
[System.Text.Json.Serialization.JsonSerializable(typeof(ErrorEnvelope))]
[System.Text.Json.Serialization.JsonSerializable(typeof(CoreState))]
[System.Text.Json.Serialization.JsonSerializable(typeof(Agent))]
[System.Text.Json.Serialization.JsonSerializable(typeof(Connection))]
[System.Text.Json.Serialization.JsonSerializable(typeof(Connector))]
[System.Text.Json.Serialization.JsonSerializable(typeof(Chat))]
[System.Text.Json.Serialization.JsonSerializable(typeof(Message))]
[System.Text.Json.Serialization.JsonSerializable(typeof(List<Message>))]
[System.Text.Json.Serialization.JsonSerializable(typeof(Routine))]
[System.Text.Json.Serialization.JsonSerializable(typeof(Skill))]
[System.Text.Json.Serialization.JsonSerializable(typeof(Memory))]
[System.Text.Json.Serialization.JsonSerializable(typeof(MemoryEntry))]
[System.Text.Json.Serialization.JsonSerializable(typeof(ModelList))]
[System.Text.Json.Serialization.JsonSerializable(typeof(ModelInfo))]
[System.Text.Json.Serialization.JsonSerializable(typeof(Meeting))]
[System.Text.Json.Serialization.JsonSerializable(typeof(MeetingTemplate))]
[System.Text.Json.Serialization.JsonSerializable(typeof(MeetingSettings))]
[System.Text.Json.Serialization.JsonSerializable(typeof(Speech))]
[System.Text.Json.Serialization.JsonSerializable(typeof(Handshake))]
[System.Text.Json.Serialization.JsonSerializable(typeof(AuthUrl))]
[System.Text.Json.Serialization.JsonSerializable(typeof(RoutineRun))]
[System.Text.Json.Serialization.JsonSerializable(typeof(DirectoryList))]
[System.Text.Json.Serialization.JsonSerializable(typeof(Empty))]
[System.Text.Json.Serialization.JsonSerializable(typeof(Process))]
[System.Text.Json.Serialization.JsonSerializable(typeof(NewConnection))]
[System.Text.Json.Serialization.JsonSerializable(typeof(DefaultModel))]
[System.Text.Json.Serialization.JsonSerializable(typeof(NewChat))]
[System.Text.Json.Serialization.JsonSerializable(typeof(ChatPatch))]
[System.Text.Json.Serialization.JsonSerializable(typeof(NewMessage))]
[System.Text.Json.Serialization.JsonSerializable(typeof(Approval))]
[System.Text.Json.Serialization.JsonSerializable(typeof(ToolPermission))]
[System.Text.Json.Serialization.JsonSerializable(typeof(TeamLogin))]
[System.Text.Json.Serialization.JsonSerializable(typeof(TeamChoice))]
[System.Text.Json.Serialization.JsonSerializable(typeof(MemoryEnabled))]
[System.Text.Json.Serialization.JsonSerializable(typeof(MemoryText))]
[System.Text.Json.Serialization.JsonSerializable(typeof(NewMeeting))]
[System.Text.Json.Serialization.JsonSerializable(typeof(MeetingUpdate))]
[System.Text.Json.Serialization.JsonSerializable(typeof(MeetingChecked))]
[System.Text.Json.Serialization.JsonSerializable(typeof(AudioAttachment))]
[System.Text.Json.Serialization.JsonSerializable(typeof(FieldPatch))]
[System.Text.Json.Serialization.JsonSerializable(typeof(SummaryPatch))]
[System.Text.Json.Serialization.JsonSerializable(typeof(ExportTarget))]
[System.Text.Json.Serialization.JsonSerializable(typeof(NewMeetingTemplate))]
[System.Text.Json.Serialization.JsonSerializable(typeof(MeetingTemplatePatch))]
[System.Text.Json.Serialization.JsonSerializable(typeof(MeetingSettingsPatch))]
[System.Text.Json.Serialization.JsonSerializable(typeof(LiveStart))]
[System.Text.Json.Serialization.JsonSerializable(typeof(LiveAnswer))]
[System.Text.Json.Serialization.JsonSerializable(typeof(SpeakersMerge))]
[System.Text.Json.Serialization.JsonSerializable(typeof(GlossaryTerm))]
[System.Text.Json.Serialization.JsonSerializable(typeof(GlossaryAdded))]
[System.Text.Json.Serialization.JsonSerializable(typeof(NewConnector))]
[System.Text.Json.Serialization.JsonSerializable(typeof(NewMailbox))]
[System.Text.Json.Serialization.JsonSerializable(typeof(SkillSyncChange))]
[System.Text.Json.Serialization.JsonSerializable(typeof(SkillSync))]
[System.Text.Json.Serialization.JsonSerializable(typeof(MessageData))]
[System.Text.Json.Serialization.JsonSerializable(typeof(TextData))]
[System.Text.Json.Serialization.JsonSerializable(typeof(TurnEndData))]
[System.Text.Json.Serialization.JsonSerializable(typeof(MeetingProgressData))]
[System.Text.Json.Serialization.JsonSerializable(typeof(SpeechProgressData))]
[System.Text.Json.Serialization.JsonSerializable(typeof(MeetingLiveData))]
public sealed partial class WireJson : System.Text.Json.Serialization.JsonSerializerContext
{
}
