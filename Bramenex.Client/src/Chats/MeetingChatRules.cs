using System.Globalization;
using System.Linq;
using System.Text.Json;
using Bramenex.Client.Api;
using Bramenex.Client.Meetings;
using Bramenex.Client.Wire;

namespace Bramenex.Client.Chats;

// Rules for a meeting's chat: which mode it's in, what it offers to start with, and how it words
// the core's errors and the changes its tool calls made.
public static class MeetingChatRules
{
    /// <summary>
    /// The change texts are formatted with German conventions whatever the machine's culture, so
    /// any number or date in a placeholder reads the German way.
    /// </summary>
    private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");

    // A meeting in review gets a chat that changes it, a done one a chat of its own, and a transcribed
    // one (or one that failed while extracting) a chat that asks about it; otherwise there is none yet.
    public static MeetingChatMode? Mode(Meeting m) => m.Status switch
    {
        MeetingStatus.Review => MeetingChatMode.Change,
        MeetingStatus.Done => MeetingChatMode.Done,
        MeetingStatus.Transcribed => MeetingChatMode.Ask,
        MeetingStatus.Failed when m.FailedAt == "extracting" => MeetingChatMode.Ask,
        _ => null,
    };

    // What the chat says by itself, before anyone asks anything.
    public static string Intro(MeetingChatMode mode) => mode switch
    {
        MeetingChatMode.Change => ChatTexts.MeetingChat_IntroChange,
        MeetingChatMode.Ask => ChatTexts.MeetingChat_IntroAsk,
        _ => ChatTexts.MeetingChat_IntroDone,
    };

    // Suggested prompts: a label and the text it fills in.
    public static IReadOnlyList<ChatExample> Examples(MeetingChatMode mode, bool fields)
    {
        var allergies = ChatTexts.MeetingChat_ExampleAllergies;
        var agreed = ChatTexts.MeetingChat_ExampleAgreed;
        // Only the change mode offers to shorten; the ask and done chats get three questions
        // instead.
        if (mode != MeetingChatMode.Change)
            return new[]
            {
                new ChatExample(allergies, allergies),
                new ChatExample(agreed, agreed),
                new ChatExample(ChatTexts.MeetingChat_ExampleOpen, ChatTexts.MeetingChat_ExampleOpen),
            };
        var examples = new List<ChatExample>
        {
            new(allergies, allergies),
            new(ChatTexts.MeetingChat_ExampleShorten, ChatTexts.MeetingChat_ExampleShorten),
        };
        // Either branch adds one entry, so a change chat always offers three prompts. With fields,
        // filling one takes the place of the "agreed" question. That offer is the only one whose
        // label and text differ.
        if (fields) examples.Add(new ChatExample(ChatTexts.MeetingChat_ExampleFillLabel, ChatTexts.MeetingChat_ExampleFillText));
        else examples.Add(new ChatExample(agreed, agreed));
        return examples;
    }

    // What went wrong with a chat turn about a meeting, in German — or null when `e` isn't one of the
    // core's errors this chat knows: busy, no transcript, a message too long, or a meeting that's gone.
    public static string? Error(Exception e)
    {
        if (e is not CoreException ce) return null;
        // The core uses these codes for other chats too, and only a message starting with "meeting
        // " is about a meeting. A "busy" or "not_found" without it returns null. The too-long case
        // doesn't need the prefix.
        var meeting = ce.Message.StartsWith("meeting ", StringComparison.Ordinal);
        return ce.Code switch
        {
            "busy" when meeting => ChatTexts.MeetingChat_Busy,
            "invalid" when meeting && ce.Message.Contains("no transcript", StringComparison.Ordinal) => ChatTexts.MeetingChat_NoTranscript,
            "invalid" when ce.Message.Contains("too long for the meeting's chat", StringComparison.Ordinal) => ChatTexts.MeetingChat_TooLong,
            "not_found" when meeting => ChatTexts.MeetingChat_Gone,
            _ => null,
        };
    }

    // What a tool call the language model made against this chat's meeting says about itself — in
    // German, relative to the meeting's fields (`fields`): the summary, or the field's label. Failed
    // calls say why in words rather than relaying the core's error raw.
    public static MeetingChange Change(ToolCall call, IReadOnlyList<MeetingField> fields)
    {
        string? id;
        string what;
        switch (call.Name)
        {
            // The case order matters: the guarded set_field must come before the plain one, which
            // catches an unknown, missing or unreadable field id.
            case "set_summary":
                (id, what) = ("summary", ChatTexts.MeetingChange_Summary);
                break;
            case "set_field" when fields.FirstOrDefault(f => f.Id == FieldId(call.Arguments)) is { } field:
                (id, what) = (field.Id, string.Format(German, ChatTexts.MeetingChange_Field, MeetingRules.Title(field)));
                break;
            case "set_field":
                (id, what) = (null, ChatTexts.MeetingChange_AField);
                break;
            default:
                // A tool this chat doesn't know counts as failed whatever its status.
                return new MeetingChange(null, ChatTexts.MeetingChange_CannotDo, true);
        }
        // The Done cases are tried in order, so "nothing changed" wins over "empty now", and both
        // over a plain change.
        var (message, failed) = call.Status switch
        {
            ToolCallStatus.Done when call.Result.Contains("nothing changed", StringComparison.Ordinal) => (string.Format(German, ChatTexts.MeetingChange_Same, what), false),
            ToolCallStatus.Done when call.Result.Contains("empty now", StringComparison.Ordinal) => (string.Format(German, ChatTexts.MeetingChange_Emptied, what), false),
            ToolCallStatus.Done => (string.Format(German, ChatTexts.MeetingChange_Changed, what), false),
            ToolCallStatus.Running or ToolCallStatus.Pending => (string.Format(German, ChatTexts.MeetingChange_Running, what), false),
            ToolCallStatus.Cancelled => (string.Format(German, ChatTexts.MeetingChange_Not, what, ChatTexts.MeetingChange_Cancelled), true),
            _ => (string.Format(German, ChatTexts.MeetingChange_Not, what, Reason(call.Result)), true),
        };
        return new MeetingChange(id, message, failed);
    }

    /// <summary>
    /// Null for JSON that won't parse, a root that isn't an object, or a missing or non-string
    /// "fieldId"; a null never matches a field.
    /// </summary>
    private static string? FieldId(string arguments)
    {
        try
        {
            using var input = JsonDocument.Parse(arguments);
            return input.RootElement.ValueKind == JsonValueKind.Object && input.RootElement.TryGetProperty("fieldId", out var id) && id.ValueKind == JsonValueKind.String ? id.GetString() : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    // What an error result says was wrong with the call, in words — matched against parts of the
    // core's (English) error texts.
    private static string Reason(string result) => new (string Found, string Reason)[]
    {
        ("has no field", ChatTexts.MeetingChange_NoField),
        ("is a checkbox", ChatTexts.MeetingChange_Checkbox),
        ("one of its options", ChatTexts.MeetingChange_Options),
        ("longer than", ChatTexts.MeetingChange_TooLong),
        ("control characters", ChatTexts.MeetingChange_Control),
        ("Error: meeting ", ChatTexts.MeetingChange_NotInReview),
    }.FirstOrDefault(k => result.Contains(k.Found, StringComparison.Ordinal)).Reason ?? ChatTexts.MeetingChange_Other;

    // Segments the user marked in the transcript, joined into one key with an "n:" prefix.
    public static string SegmentSelection(IEnumerable<int> segments) =>
        "n:" + string.Join(',', segments);
}
