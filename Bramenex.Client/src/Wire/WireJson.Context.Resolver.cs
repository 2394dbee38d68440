using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Bramenex.Client.Wire.Bodies;

#nullable enable annotations
namespace Bramenex.Client.Wire
{
    /// <summary>
    /// Source-generated serializer context for the wire types.
    /// </summary>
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
    [JsonSerializable(typeof(AuthUrl))]
    [JsonSerializable(typeof(RoutineRun))]
    [JsonSerializable(typeof(DirectoryList))]
    [JsonSerializable(typeof(Empty))]
    [JsonSerializable(typeof(Process))]
    [JsonSerializable(typeof(NewConnection))]
    [JsonSerializable(typeof(DefaultModel))]
    [JsonSerializable(typeof(NewChat))]
    [JsonSerializable(typeof(ChatPatch))]
    [JsonSerializable(typeof(NewMessage))]
    [JsonSerializable(typeof(Approval))]
    [JsonSerializable(typeof(ToolPermission))]
    [JsonSerializable(typeof(TeamLogin))]
    [JsonSerializable(typeof(TeamChoice))]
    [JsonSerializable(typeof(MemoryEnabled))]
    [JsonSerializable(typeof(MemoryText))]
    [JsonSerializable(typeof(NewMeeting))]
    [JsonSerializable(typeof(MeetingUpdate))]
    [JsonSerializable(typeof(MeetingChecked))]
    [JsonSerializable(typeof(AudioAttachment))]
    [JsonSerializable(typeof(FieldPatch))]
    [JsonSerializable(typeof(SummaryPatch))]
    [JsonSerializable(typeof(ExportTarget))]
    [JsonSerializable(typeof(NewMeetingTemplate))]
    [JsonSerializable(typeof(MeetingTemplatePatch))]
    [JsonSerializable(typeof(MeetingSettingsPatch))]
    [JsonSerializable(typeof(LiveStart))]
    [JsonSerializable(typeof(LiveAnswer))]
    [JsonSerializable(typeof(SpeakersMerge))]
    [JsonSerializable(typeof(GlossaryTerm))]
    [JsonSerializable(typeof(GlossaryAdded))]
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
    public sealed partial class WireJson : JsonSerializerContext, IJsonTypeInfoResolver
    {
    }
}
