using CommunityToolkit.Mvvm.ComponentModel;

namespace Bramenex.Client.Platform;

/// <summary>
/// Speaks text the way a screen reader expects it: two live regions in the
/// window, re-announced by changing the text. Creating it does nothing
/// visible - the regions only live in a mounted control of a window.
/// </summary>
public sealed partial class LiveAnnouncer : ObservableObject, IAnnouncer
{
    /// <summary>
    /// Polite and urgent text live in separate properties so one kind never overwrites the other.
    /// </summary>
    [ObservableProperty]
    public partial string Polite { get; private set; } = "";

    [ObservableProperty]
    public partial string Urgent { get; private set; } = "";

    public void Announce(string text, bool urgent = false)
    {
        text = text.Trim();
        // Blank or whitespace-only text changes nothing.
        if (text.Length == 0) return;
        if (urgent) Urgent = Again(Urgent, text);
        else Polite = Again(Polite, text);
    }

    /// Same text again changes nothing downstream - UIA only speaks a property
    /// change on a different value - so the repeat gets a no-break space the
    /// screen reader does not sound out: the same status, announced again.
    private static string Again(string now, string text) => now == text ? text + "\u00A0" : text;
}
