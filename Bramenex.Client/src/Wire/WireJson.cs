#pragma warning disable CS1591
namespace Bramenex.Client.Wire
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Metadata;

    // These options apply to every registered type. CamelCase naming maps a property such as
    // ChatId to "chatId". Strict number handling means a quoted number like "42" for an int field
    // makes reading throw a JsonException instead of being parsed. JSON properties with no
    // matching member are skipped, and null values are left out when writing. Each root type needs
    // its own JsonSerializable line, which is why List<Message> is listed apart from Message. A
    // new wire type must be added here too, or the context has no metadata for it.
    [JsonSourceGenerationOptions(
        PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
        NumberHandling = JsonNumberHandling.Strict,
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Skip,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
    [JsonSerializable(typeof(ErrorEnvelope))]
    [JsonSerializable(typeof(CoreState))]
    [JsonSerializable(typeof(Agent))]
    [JsonSerializable(typeof(Bodies.Approval))]
    [JsonSerializable(typeof(Bodies.ToolPermission))]
    [JsonSerializable(typeof(Bodies.AudioAttachment))]
    [JsonSerializable(typeof(Bodies.AuthUrl))]
    [JsonSerializable(typeof(Bodies.ChatPatch))]
    [JsonSerializable(typeof(Bodies.DefaultModel))]
    [JsonSerializable(typeof(Bodies.DirectoryList))]
    [JsonSerializable(typeof(Bodies.Empty))]
    [JsonSerializable(typeof(Bodies.ExportTarget))]
    [JsonSerializable(typeof(Bodies.FieldPatch))]
    [JsonSerializable(typeof(Bodies.GlossaryAdded))]
    [JsonSerializable(typeof(Bodies.GlossaryTerm))]
    [JsonSerializable(typeof(Bodies.LiveAnswer))]
    [JsonSerializable(typeof(Bodies.LiveStart))]
    [JsonSerializable(typeof(Bodies.MeetingChecked))]
    [JsonSerializable(typeof(Bodies.MeetingSettingsPatch))]
    [JsonSerializable(typeof(Bodies.MeetingTemplatePatch))]
    [JsonSerializable(typeof(Bodies.MeetingUpdate))]
    [JsonSerializable(typeof(Bodies.MemoryEnabled))]
    [JsonSerializable(typeof(Bodies.MemoryText))]
    [JsonSerializable(typeof(Bodies.NewChat))]
    [JsonSerializable(typeof(Bodies.NewConnection))]
    [JsonSerializable(typeof(Bodies.NewMeeting))]
    [JsonSerializable(typeof(Bodies.NewMeetingTemplate))]
    [JsonSerializable(typeof(Bodies.NewMessage))]
    [JsonSerializable(typeof(Bodies.Process))]
    [JsonSerializable(typeof(Bodies.RoutineRun))]
    [JsonSerializable(typeof(Bodies.SpeakersMerge))]
    [JsonSerializable(typeof(Bodies.SummaryPatch))]
    [JsonSerializable(typeof(Bodies.TeamChoice))]
    [JsonSerializable(typeof(Bodies.TeamLogin))]
    [JsonSerializable(typeof(Chat))]
    [JsonSerializable(typeof(Connection))]
    [JsonSerializable(typeof(Connector))]
    [JsonSerializable(typeof(Handshake))]
    [JsonSerializable(typeof(Meeting))]
    [JsonSerializable(typeof(MeetingSettings))]
    [JsonSerializable(typeof(MeetingTemplate))]
    [JsonSerializable(typeof(Memory))]
    [JsonSerializable(typeof(MemoryEntry))]
    [JsonSerializable(typeof(Message))]
    [JsonSerializable(typeof(ModelInfo))]
    [JsonSerializable(typeof(ModelList))]
    [JsonSerializable(typeof(Routine))]
    [JsonSerializable(typeof(SettingsBodies.NewConnector))]
    [JsonSerializable(typeof(SettingsBodies.NewMailbox))]
    [JsonSerializable(typeof(SettingsBodies.SkillSyncChange))]
    [JsonSerializable(typeof(Skill))]
    [JsonSerializable(typeof(SkillSync))]
    [JsonSerializable(typeof(Speech))]
    [JsonSerializable(typeof(EventData.MeetingLiveData))]
    [JsonSerializable(typeof(EventData.MeetingProgressData))]
    [JsonSerializable(typeof(EventData.MessageData))]
    [JsonSerializable(typeof(EventData.SpeechProgressData))]
    [JsonSerializable(typeof(EventData.TextData))]
    [JsonSerializable(typeof(EventData.TurnEndData))]
    [JsonSerializable(typeof(List<Message>))]
    public sealed partial class WireJson : JsonSerializerContext, IJsonTypeInfoResolver
    {
    }
}
