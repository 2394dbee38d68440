using Bramenex.Client.Meetings;
using Bramenex.Client.Platform;
using Bramenex.Client.State;

namespace Bramenex.Client.Background;

// How quitting is handled: right away when nothing is taken down with it, after asking when a
// recording is running or enabled routines would stop; closing the window with routines on says
// once that the app keeps running in the tray.
public sealed class QuitFlow
{
    // Whether the quit is part of a restart.
    private readonly Func<bool>? restarting;

    // Whether the app keeps running in the tray; it decides the wording of the quit prompt.
    public bool Icon { get; set; }

    // A one-time flag in the app's settings: the tray hint has been shown.
    public const string CloseHintKey = "closeHintShown";

    public QuitFlow(QuitGuard meetings, AppState state, IDialogs dialogs, IAppSettings settings, Func<bool>? restarting = null)
    {
        this.meetings = meetings;
        this.state = state;
        this.dialogs = dialogs;
        this.settings = settings;
        this.restarting = restarting;
        // Assumes the tray icon until told otherwise.
        Icon = true;
    }

    public bool MustAsk => meetings.MustAsk || AsksAboutRoutines;

    // A restart never asks about routines; otherwise only once the core is ready and a routine is on.
    private bool AsksAboutRoutines =>
        restarting?.Invoke() != true
        && state.Phase == CorePhase.Ready && state.Routines.Any(r => r.Enabled);

    // A running recording's own prompt comes first; otherwise the routines that would stop are asked about.
    public async Task<bool> ConfirmAsync()
    {
        // A running recording's prompt stands in for the routines prompt; routines aren't asked
        // about then.
        if (meetings.MustAsk) return await meetings.ConfirmAsync();
        if (AsksAboutRoutines && !await dialogs.ConfirmAsync(new("Bramenex beenden?",
            Icon ? "Deine Routinen laufen nur, solange Bramenex läuft. Du kannst das Fenster schließen, Bramenex läuft dann im Infobereich weiter."
                 : "Deine Routinen laufen nur, solange Bramenex läuft. Minimiere das Fenster, statt es zu schließen, damit sie weiterlaufen.",
            "Beenden", false, true, null)))
            return false;
        // Even after the routines prompt is accepted, the guard's own confirmation decides.
        return await meetings.ConfirmAsync();
    }

    private readonly QuitGuard meetings;
    private readonly AppState state;
    private readonly IDialogs dialogs;
    private readonly IAppSettings settings;
    private bool quitting;
    // Raised when a quit that was part of a restart is cancelled.
    public event Action? RestartCancelled;

    public async Task QuitAsync(Action showWindow, Action shutdown)
    {
        // Several quits can arrive while a confirmation is still up — let in only one.
        if (quitting) { showWindow(); return; }
        quitting = true;
        try
        {
            // Read before prompting, so a cancel raises RestartCancelled according to what held
            // when the quit began.
            var restart = restarting?.Invoke() == true;
            // The window comes up only when a prompt will follow.
            if (MustAsk) showWindow();
            if (await ConfirmAsync()) shutdown();
            else if (restart) RestartCancelled?.Invoke();
        }
        finally { quitting = false; }
    }

    public async Task WindowClosingAsync()
    {
        // The flag is set only after the hint was shown. With no enabled routine nothing is
        // stored, so the hint can still appear on a later close.
        if (settings.Get(CloseHintKey) == "true") return;
        if (!state.Routines.Any(r => r.Enabled)) return;
        await dialogs.ConfirmAsync(new("Bramenex",
            "Bramenex läuft im Infobereich weiter, damit deine Routinen laufen können.", "OK", false, false, null));
        settings.Set(CloseHintKey, "true");
    }
}
