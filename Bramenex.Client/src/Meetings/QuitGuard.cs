using Bramenex.Client.Platform;

namespace Bramenex.Client.Meetings;

// Every way of quitting the app ends in this same question, asked once, so a
// running take is never thrown away without asking.
public sealed class QuitGuard(MeetingsModel model, IDialogs dialogs)
{
    // The take is attached within this long or the attach is abandoned: a host that
    // never reads should not hold the window open forever.
    public static readonly TimeSpan AttachWait = TimeSpan.FromSeconds(5);

    // Fires when the person declines to quit. The window may already be hidden to
    // the tray, and a silently refused close would look like a dead ×.
    public event Action QuitCancelled;

    // True while a close would cost something and has to be asked about first.
    public bool MustAsk => Question() is not null;

    // Resolves one Quit attempt: true means go ahead. The recording is stopped and
    // attached before the app goes (a no-op when none is running), because nothing
    // attaches after Quit. The attach is awaited, but only up to AttachWait.
    public async Task<bool> ConfirmAsync()
    {
        // With nothing to lose there is no dialog. The quit goes straight on to the stop below.
        if (Question() is { } question && !await dialogs.ConfirmAsync(question))
        {
            // The event fires only on a refusal, never when the person confirms.
            QuitCancelled?.Invoke();
            return false;
        }
        // WaitAsync only stops the waiting; the stop itself is not cancelled and may still finish
        // while the app goes down. A failure other than the timeout escapes ConfirmAsync.
        try { await model.StopRecordingAsync().WaitAsync(AttachWait); }
        catch (TimeoutException) { } // quits anyway — losing one take beats hanging forever
        return true;
    }

    // What a close would cost, if anything: the take nobody has stopped yet, and
    // otherwise any meeting whose work is still running.
    Confirmation Question()
    {
        // The running take is checked first, so its own message wins when meetings are also still
        // working.
        if (model.RecordingMeeting != null)
            return new(Texts.Quit_RecordingTitle, Texts.Quit_RecordingMessage, Texts.Quit_Anyway, Destructive: true, CanCancel: true);
        return model.State.Meetings.Any(m => m.Working)
            ? new(Texts.Quit_WorkingTitle, Texts.Quit_WorkingMessage, Texts.Quit_Anyway, Destructive: true, CanCancel: true)
            : null;
    }
}
