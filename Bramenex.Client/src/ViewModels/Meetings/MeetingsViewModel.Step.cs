namespace Bramenex.Client.ViewModels.Meetings;

/// <summary>
/// The stage an open meeting is waiting on. The wire no longer names these in the JSON, the
/// server derives the action from the meeting's status and transcript flag, so the client
/// reads the status, not a step word.
/// </summary>
public enum StepKind
{
    /// <summary>Still reading the meeting, nothing decided yet.</summary>
    Loading,

    /// <summary>A failed meeting with no step, nothing left to do here.</summary>
    None,

    /// <summary>No recording yet, the client asks for one.</summary>
    Record,

    /// <summary>A recording is being transcribed, nothing to do but wait.</summary>
    Transcribing,

    /// <summary>The transcript is ready, the client names the speakers.</summary>
    Transcribed,

    /// <summary>Work is running, nothing to do but wait.</summary>
    Extracting,

    /// <summary>It failed, the client asks to retry.</summary>
    Failed,

    /// <summary>Extraction finished, the draft is ready to check and adjust.</summary>
    Review,

    /// <summary>It is finished, read only at most.</summary>
    Done,

    /// <summary>A status this build does not know, show the meeting, offer nothing.</summary>
    Unknown,
}
