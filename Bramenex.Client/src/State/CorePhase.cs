namespace Bramenex.Client.State;

/// <summary>Where the backend's connection to its engine stands.</summary>
public enum CorePhase
{
    /// <summary>Still establishing the engine, or about to retry already.</summary>
    Starting,

    /// <summary>Established, answering requests.</summary>
    Ready,

    /// <summary>Gave up establishing, or established then collapsed.</summary>
    Trouble,
}
