namespace Bramenex.Client.Platform;

/// Announces nothing - the default for a surface that is not on screen.
public sealed class NoAnnouncer : IAnnouncer
{
    /// <summary>
    /// Drops every text, whether blank or urgent, so callers need not check if a surface is shown.
    /// </summary>
    public void Announce(string text, bool urgent = false) { }
}
