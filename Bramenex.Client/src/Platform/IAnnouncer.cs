namespace Bramenex.Client.Platform;

/// <summary>For a screen reader: a line announced the moment it arrives, while the field
/// keeps its focus.</summary>
public interface IAnnouncer
{
    /// <param name="urgent">An alert rather than a status, spoken ahead of whatever is being read.</param>
    void Announce(string text, bool urgent = false);
}
