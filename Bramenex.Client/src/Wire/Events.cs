using System.Text.Json;

namespace Bramenex.Client.Wire;

/// A decoded core→client envelope.
public abstract record CoreEvent
{
    /// Decode a tagged envelope. Null for events this client doesn't know.
    public static CoreEvent? Decode(string type, string data) => type switch
    {
        "state" => new StateEvent(Read(data, WireJson.Default.CoreState)),
        "memory" => new MemoryEvent(Read(data, WireJson.Default.Memory)),
        "message" => DecodeMessage(data),
        "delta" => Text(data, (c, m, t) => new DeltaEvent(c, m, t)),
        "thinking" => Text(data, (c, m, t) => new ThinkingEvent(c, m, t)),
        "turn_end" => DecodeTurnEnd(data),
        "meeting" => DecodeMeeting(data),
        "meeting_live" => DecodeMeetingLive(data),
        "speech" => new SpeechProgressEvent(Read(data, WireJson.Default.SpeechProgressData).Progress),
        _ => null,
    };

    /// <summary>
    /// Deserialize throws JsonException on malformed JSON, and a literal null payload is also
    /// turned into JsonException, so every decoder either returns an event or throws.
    /// </summary>
    private static T Read<T>(string data, System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> info) =>
        JsonSerializer.Deserialize(data, info) ?? throw new JsonException("null event data");

    private static CoreEvent DecodeMessage(string data)
    {
        var d = Read(data, WireJson.Default.MessageData);
        // Message is the only field that must be present; a missing chat id becomes "".
        return d.Message is { } m ? new MessageEvent(d.ChatId ?? "", m)
            : throw new JsonException("message event without a message");
    }

    /// <summary>
    /// Shared by delta and thinking. Missing ids or text become "", so an empty run still yields an
    /// event.
    /// </summary>
    private static CoreEvent? Text(string data,
        Func<string, string, string, CoreEvent> make)
    {
        var d = Read(data, WireJson.Default.TextData);
        return make(d.ChatId ?? "", d.MessageId ?? "", d.Text ?? "");
    }

    private static CoreEvent DecodeTurnEnd(string data)
    {
        var d = Read(data, WireJson.Default.TurnEndData);
        // A null Error means the turn succeeded.
        return new TurnEndEvent(d.ChatId ?? "", d.Error);
    }

    private static CoreEvent DecodeMeeting(string data)
    {
        var d = Read(data, WireJson.Default.MeetingProgressData);
        // A missing progress value deserializes to 0.
        return new MeetingProgressEvent(d.Id ?? "", d.Progress);
    }

    private static CoreEvent DecodeMeetingLive(string data)
    {
        var d = Read(data, WireJson.Default.MeetingLiveData);
        // Absent flags deserialize to false, so a chunk without "ended" does not close the
        // transcript.
        return new MeetingLiveEvent(d.Id ?? "", d.Text ?? "", d.Unsure, d.Skipped, d.Ended);
    }
}

/// Core pushed the whole snapshot. Replaces the current one (replace, never merge).
public sealed record StateEvent(CoreState State) : CoreEvent;

/// Core changed memory out of band.
public sealed record MemoryEvent(Memory Memory) : CoreEvent;

/// A complete message landed.
public sealed record MessageEvent(string ChatId, Message Message) : CoreEvent;

/// A run of response text.
public sealed record DeltaEvent(string ChatId, string MessageId, string Text) : CoreEvent;

/// A run of thinking text.
public sealed record ThinkingEvent(string ChatId, string MessageId, string Text) : CoreEvent;

/// The turn is over. `Error` is set when it failed.
public sealed record TurnEndEvent(string ChatId, WireError? Error) : CoreEvent;

/// Meeting processing progress.
public sealed record MeetingProgressEvent(string Id, double Progress) : CoreEvent;

/// One chunk of live transcription.
public sealed record MeetingLiveEvent(
    string Id, string Text, bool Unsure, bool Skipped, bool Ended = false) : CoreEvent;

/// Speech playback progress.
public sealed record SpeechProgressEvent(double Progress) : CoreEvent;
