namespace Bramenex.Client.Wire
{
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptions(PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull, NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict, UnmappedMemberHandling = global::System.Text.Json.Serialization.JsonUnmappedMemberHandling.Skip)]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Bramenex.Client.Wire.SkillBodies.SkillText))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Bramenex.Client.Wire.SkillBodies.ShareRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Bramenex.Client.Wire.SkillBodies.SharedSkill))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Bramenex.Client.Wire.SkillBodies.SkillProposal))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Bramenex.Client.Wire.SkillBodies.ProposalId))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Bramenex.Client.Wire.SkillBodies.ImportRequest))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Bramenex.Client.Wire.SkillBodies.ImportResult))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::Bramenex.Client.Wire.SkillBodies.OffRequest))]
    public sealed partial class SkillsJson : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
