/*
 * Declares a System.Text.Json source-generation context that holds compile-time serialization
 * metadata for the client's wire types, so they can be serialized and deserialized without runtime
 * reflection. Each JsonSerializable attribute registers one type to be read or written as a
 * top-level value, and the generator also produces metadata for types reachable through their
 * properties. Callers pass the generated type-info properties of WireJson to JsonSerializer. A
 * type that is neither registered nor reachable has no metadata in this context. The class is
 * partial because the generator supplies its body.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Bramenex.Client.Wire
{
    // These options apply to every registered type. A property named MeetingId is written and read
    // as meetingId, and null-valued properties are left out when writing. Numbers must appear as
    // JSON numbers, so a quoted "5" fails to read into an int. JSON properties with no matching
    // member are skipped when reading instead of raising an error. List<Message> is registered
    // separately because a top-level array needs its own entry alongside Message.
    [JsonSourceGenerationOptions(
        PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        NumberHandling = JsonNumberHandling.Strict,
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Skip)]
    [JsonSerializable(typeof(ErrorEnvelope))]
    [JsonSerializable(typeof(CoreState))]
    [JsonSerializable(typeof(Agent))]
    [JsonSerializable(typeof(Connection))]
    [JsonSerializable(typeof(Connector))]
    [JsonSerializable(typeof(Chat))]
    [JsonSerializable(typeof(Message))]
    [JsonSerializable(typeof(List<Message>))]
    [JsonSerializable(typeof(Routine))]
    [JsonSerializable(typeof(Skill))]
    [JsonSerializable(typeof(Memory))]
    [JsonSerializable(typeof(MemoryEntry))]
    [JsonSerializable(typeof(ModelList))]
    [JsonSerializable(typeof(ModelInfo))]
    [JsonSerializable(typeof(Meeting))]
    [JsonSerializable(typeof(MeetingTemplate))]
    [JsonSerializable(typeof(MeetingSettings))]
    [JsonSerializable(typeof(Speech))]
    [JsonSerializable(typeof(Handshake))]
    [JsonSerializable(typeof(Bodies.AuthUrl))]
    [JsonSerializable(typeof(Bodies.RoutineRun))]
    [JsonSerializable(typeof(Bodies.DirectoryList))]
    [JsonSerializable(typeof(Bodies.Empty))]
    [JsonSerializable(typeof(Bodies.Process))]
    [JsonSerializable(typeof(Bodies.NewConnection))]
    [JsonSerializable(typeof(Bodies.DefaultModel))]
    [JsonSerializable(typeof(Bodies.NewChat))]
    [JsonSerializable(typeof(Bodies.ChatPatch))]
    [JsonSerializable(typeof(Bodies.NewMessage))]
    [JsonSerializable(typeof(Bodies.Approval))]
    [JsonSerializable(typeof(Bodies.ToolPermission))]
    [JsonSerializable(typeof(Bodies.TeamLogin))]
    [JsonSerializable(typeof(Bodies.TeamChoice))]
    [JsonSerializable(typeof(Bodies.MemoryEnabled))]
    [JsonSerializable(typeof(Bodies.MemoryText))]
    [JsonSerializable(typeof(Bodies.NewMeeting))]
    [JsonSerializable(typeof(Bodies.MeetingUpdate))]
    [JsonSerializable(typeof(Bodies.MeetingChecked))]
    [JsonSerializable(typeof(Bodies.AudioAttachment))]
    [JsonSerializable(typeof(Bodies.FieldPatch))]
    [JsonSerializable(typeof(Bodies.SummaryPatch))]
    [JsonSerializable(typeof(Bodies.ExportTarget))]
    [JsonSerializable(typeof(Bodies.NewMeetingTemplate))]
    [JsonSerializable(typeof(Bodies.MeetingTemplatePatch))]
    [JsonSerializable(typeof(Bodies.MeetingSettingsPatch))]
    [JsonSerializable(typeof(Bodies.LiveStart))]
    [JsonSerializable(typeof(Bodies.LiveAnswer))]
    [JsonSerializable(typeof(Bodies.SpeakersMerge))]
    [JsonSerializable(typeof(Bodies.GlossaryTerm))]
    [JsonSerializable(typeof(Bodies.GlossaryAdded))]
    [JsonSerializable(typeof(SettingsBodies.NewConnector))]
    [JsonSerializable(typeof(SettingsBodies.NewMailbox))]
    [JsonSerializable(typeof(SettingsBodies.SkillSyncChange))]
    [JsonSerializable(typeof(SkillSync))]
    [JsonSerializable(typeof(EventData.MessageData))]
    [JsonSerializable(typeof(EventData.TextData))]
    [JsonSerializable(typeof(EventData.TurnEndData))]
    [JsonSerializable(typeof(EventData.MeetingProgressData))]
    [JsonSerializable(typeof(EventData.SpeechProgressData))]
    [JsonSerializable(typeof(EventData.MeetingLiveData))]
    public sealed partial class WireJson : JsonSerializerContext;
}
