namespace Bramenex.Client.Wire;

/// <summary>Who said a message. Wire values mirror the lowercase names.</summary>
[System.Text.Json.Serialization.JsonConverter(typeof(WireEnumConverter<MessageRole>))]
public enum MessageRole
{
    /// <summary>
    /// Unknown is value 0, the default of any role left unset.
    /// </summary>
    Unknown,
    User,
    Assistant,
}

/// <summary>Where one tool call stands.</summary>
[System.Text.Json.Serialization.JsonConverter(typeof(WireEnumConverter<ToolCallStatus>))]
public enum ToolCallStatus
{
    /// <summary>
    /// Unknown is value 0, the default of any tool call status left unset.
    /// </summary>
    Unknown,
    Running,
    Pending,
    Done,
    Failed,
    Denied,
    Cancelled,
}

/// <summary>
/// Where a meeting stands, what you should do next with it. Wire values mirror the
/// lowercase names.
/// </summary>
[System.Text.Json.Serialization.JsonConverter(typeof(WireEnumConverter<MeetingStatus>))]
public enum MeetingStatus
{
    /// <summary>
    /// Unknown is value 0. The meeting view has its own StepKind.Unknown for this case.
    /// </summary>
    Unknown,
    New,
    Recorded,
    Transcribing,
    Transcribed,
    Extracting,
    Review,
    Done,
    Failed,
}

/// <summary>The local offline speech recognizer's state, as /speech/state reports it.</summary>
[System.Text.Json.Serialization.JsonConverter(typeof(WireEnumConverter<SpeechStatus>))]
public enum SpeechStatus
{
    /// <summary>
    /// Unknown is value 0, the default of any speech state left unset.
    /// </summary>
    Unknown,
    Unavailable,
    Missing,
    Downloading,
    Ready,
    Failed,
}
