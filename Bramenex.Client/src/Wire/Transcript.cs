/*
 * Records for the wire form of a chat transcript: messages carrying tool calls, attachments, skill
 * references and optional token usage, plus a task's schedule. String properties turn an incoming
 * null into an empty string, so readers never see null text. Usage goes through a custom converter
 * that yields null when the value has the wrong shape instead of failing the whole message.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Bramenex.Client.Wire;

public sealed record ToolCallCheck
{
    public bool Allowed { get; init; }
    public string Reason { get; init => field = value ?? ""; } = "";
}

public sealed record ToolCall
{
    /// <summary>
    /// A JSON null here becomes "" rather than null, which is what IsConnector and the other length
    /// checks rely on.
    /// </summary>
    public string Id { get; init => field = value ?? ""; } = "";
    public string Name { get; init => field = value ?? ""; } = "";
    public string Arguments { get; init => field = value ?? ""; } = "";
    public string ConnectorId { get; init => field = value ?? ""; } = "";
    public ToolCallStatus Status { get; init; }
    public string Result { get; init => field = value ?? ""; } = "";
    public string Path { get; init => field = value ?? ""; } = "";
    public bool Exists { get; init; }
    public string Content { get; init => field = value ?? ""; } = "";
    public string To { get; init => field = value ?? ""; } = "";
    public bool Dir { get; init; }
    public ToolCallCheck? Check { get; init; }

    /// <summary>
    /// JsonIgnore keeps this derived flag out of serialized output; an empty ConnectorId means the
    /// call is not a connector call.
    /// </summary>
    [JsonIgnore] public bool IsConnector => ConnectorId.Length > 0;
}

public sealed record Message
{
    public string Id { get; init => field = value ?? ""; } = "";
    public MessageRole Role { get; init; }
    public string Text { get; init => field = value ?? ""; } = "";
    public string CreatedAt { get; init => field = value ?? ""; } = "";
    public string Thinking { get; init => field = value ?? ""; } = "";
    public IReadOnlyList<Attachment> Attachments { get; init => field = ValueList.Of(value); } = ValueList<Attachment>.Empty;
    public IReadOnlyList<SkillRef> Skills { get; init => field = ValueList.Of(value); } = ValueList<SkillRef>.Empty;
    public IReadOnlyList<ToolCall> ToolCalls { get; init => field = ValueList.Of(value); } = ValueList<ToolCall>.Empty;
    [JsonConverter(typeof(MessageUsageConverter))] public MessageUsage? Usage { get; init; }
}

/// Lenient decode — a malformed usage object drops token counts, never the turn.
public sealed class MessageUsageConverter : JsonConverter<MessageUsage>
{
    public override MessageUsage? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // ParseValue consumes the entire usage value, so the reader ends past it even when the
        // method returns null, and decoding of the enclosing message continues.
        using var doc = JsonDocument.ParseValue(ref reader);
        var root = doc.RootElement;
        if (root.ValueKind != JsonValueKind.Object) return null;
        var model = root.TryGetProperty("model", out var m) && m.ValueKind == JsonValueKind.String ? m.GetString() : null;
        if (string.IsNullOrEmpty(model)) return null;
        // A missing key, a non-number, or a number that doesn't fit Int64 (such as 1.5) gives
        // null; for example {"model":"x","inputTokens":"12"} yields InputTokens null.
        long? Num(string key) => root.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt64(out var n) ? n : null;
        // An absent or unreadable ms becomes 0, since Ms is not nullable.
        return new MessageUsage { Model = model!, InputTokens = Num("inputTokens"), OutputTokens = Num("outputTokens"), Ms = Num("ms") ?? 0 };
    }

    public override void Write(Utf8JsonWriter writer, MessageUsage value, JsonSerializerOptions options)
    {
        writer.WriteStartObject();
        writer.WriteString("model", value.Model);
        // Null counts are left out rather than written, so reading the output back yields null
        // again.
        if (value.InputTokens is { } input) writer.WriteNumber("inputTokens", input);
        if (value.OutputTokens is { } output) writer.WriteNumber("outputTokens", output);
        writer.WriteNumber("ms", value.Ms);
        writer.WriteEndObject();
    }
}

public sealed record MessageUsage
{
    public string Model { get; init => field = value ?? ""; } = "";
    public long? InputTokens { get; init; }
    public long? OutputTokens { get; init; }
    public long Ms { get; init; }
}

/// A task's recurrence rule.
public sealed record Schedule
{
    /// <summary>
    /// These defaults apply only when the property is absent; an explicit JSON null becomes "", not
    /// "daily".
    /// </summary>
    public string Kind { get; init => field = value ?? ""; } = "daily";
    public string Time { get; init => field = value ?? ""; } = "08:00";
    public int Weekday { get; init; } = 1;
}
