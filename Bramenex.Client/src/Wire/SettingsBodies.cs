/*
 * Each record serializes through JsonPropertyName to snake_case request fields and replaces the
 * record's default ToString, which would print every property, with a hand-written one that names
 * only chosen fields.
 */
using System.Text.Json.Serialization;

namespace Bramenex.Client.Wire;

/// <summary>
/// Per-action request bodies for the settings section's add/change actions. Their text
/// output leaves out keys and passwords.
/// </summary>
public static class SettingsBodies
{
    public sealed record NewConnector(
        [property: JsonPropertyName("name")] string Name,
        [property: JsonPropertyName("url")] string Url,
        [property: JsonPropertyName("apikey")] string ApiKey)
    {
        public override string ToString() => $"NewConnector {{ Name = {Name}, Url = {Url} }}";
    }

    public sealed record NewMailbox(
        [property: JsonPropertyName("mail")] MailAccount Mail,
        [property: JsonPropertyName("apikey")] string ApiKey)
    {
        /// <summary>
        /// Only the address is read from Mail, so no other MailAccount field reaches the text.
        /// </summary>
        public override string ToString() => $"NewMailbox {{ Address = {Mail.Address} }}";
    }

    public sealed record SkillSyncChange(
        [property: JsonPropertyName("password")] string? Password,
        [property: JsonPropertyName("new_password")] string? NewPassword,
        [property: JsonPropertyName("reset")] bool Reset)
    {
        /// <summary>
        /// Both password fields are omitted, so a reset request prints as "SkillSyncChange { Reset
        /// = True }".
        /// </summary>
        public override string ToString() => $"SkillSyncChange {{ Reset = {Reset} }}";
    }
}
