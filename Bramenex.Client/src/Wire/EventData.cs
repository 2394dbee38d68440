/*
 * Positional records whose properties carry JsonPropertyName attributes, so System.Text.Json binds
 * snake_case event fields such as chat_id and message_id to PascalCase properties; each record
 * stands alone and shares no state with the others.
 */
using System.Text.Json.Serialization;

namespace Bramenex.Client.Wire;

/// <summary>
/// Per-event payload records. The client deserializes event bodies into these records.
/// </summary>
public static class EventData
{
    public sealed record MessageData(
        [property: JsonPropertyName("chat_id")] string ChatId,
        [property: JsonPropertyName("message")] Message Message);

    public sealed record TextData(
        [property: JsonPropertyName("chat_id")] string ChatId,
        [property: JsonPropertyName("message_id")] string MessageId,
        [property: JsonPropertyName("text")] string Text);

    /// <summary>
    /// Error is nullable, so an error field that is absent or null binds as null.
    /// </summary>
    public sealed record TurnEndData(
        [property: JsonPropertyName("chat_id")] string ChatId,
        [property: JsonPropertyName("error")] WireError? Error);

    public sealed record MeetingProgressData(
        [property: JsonPropertyName("id")] string Id,
        [property: JsonPropertyName("progress")] double Progress);

    /// <summary>
    /// Unlike MeetingProgressData, this record carries no id, only the progress value.
    /// </summary>
    public sealed record SpeechProgressData(
        [property: JsonPropertyName("progress")] double Progress);

    public sealed record MeetingLiveData(
        [property: JsonPropertyName("id")] string Id,
        [property: JsonPropertyName("text")] string Text,
        [property: JsonPropertyName("unsure")] bool Unsure,
        [property: JsonPropertyName("skipped")] bool Skipped,
        [property: JsonPropertyName("ended")] bool Ended);
}
