namespace Bramenex.Client.Meetings;

/// <summary>A pane that takes the sidebar while it is open: the meeting record, a recording's
/// details. The chat hides while one is open and comes back when it closes.</summary>
public interface ISidebarPane
{
    bool IsOpen { get; set; }
    /// <summary>
    /// The chat listens for this to hide or come back as IsOpen flips.
    /// </summary>
    event Action Changed;
}
