using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Bramenex.Client.Navigation;
using Bramenex.Client.State;
using Bramenex.Client.Wire;

namespace Bramenex.Client.Background;

// A notification to show: its title, its text, and what clicking it opens.
public sealed record Notice(string Title, string Text, Action? Open = null);

// Shows nothing.
public sealed class NoNotifications : INotifications
{
    public void Show(Notice notice)
    {
    }
}

// Tells about routine runs that end and about routine chats waiting on the user — unless the app
// is in front of the user.
public sealed class RoutineNotifier : IDisposable
{
    private readonly AppState state;
    private readonly INotifications notes;
    private readonly Action<Route> open;
    private readonly Func<bool> inFront;
    /// <summary>
    /// seen holds every routine chat already counted, so each is looked at once. runs holds the
    /// chats whose next turn end gets reported.
    /// </summary>
    private readonly HashSet<string> seen = [], runs = [];
    private HashSet<string> waiting = [];

    public RoutineNotifier(AppState state, INotifications notes, Action<Route> open, Func<bool> inFront)
    {
        this.state = state;
        this.notes = notes;
        this.open = open;
        this.inFront = inFront;
        // The baseline announces no waiting chats that are already there. A chat already running
        // still goes into runs, so the end of that run is reported.
        Update(baseline: true);
        state.ChatActivity += OnActivity;
        state.PropertyChanged += OnState;
    }

    public void Dispose()
    {
        state.ChatActivity -= OnActivity;
        state.PropertyChanged -= OnState;
    }

    private void OnActivity(object? _, CoreEvent e)
    {
        // Remove both checks and clears, so a chat's end is reported at most once. Since seen
        // keeps the chat from being added again, later turns in the same chat stay quiet.
        if (e is TurnEndEvent end && runs.Remove(end.ChatId) && RoutineChat(end.ChatId) is { } chat)
            Notify(chat, end.Error is null ? "Die Routine ist fertig." : $"Die Routine hat nicht geklappt.");
    }

    private void OnState(object? _, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(AppState.Chats)) return;
        // Until the state is synced, the chats only set the baseline; nothing is reported for them.
        Update(baseline: !state.Synced);
    }

    private void Update(bool baseline)
    {
        // seen.Add inside the filter is a side effect: a chat passes only the first time it shows
        // up.
        foreach (var chat in state.Chats.Where(c => c.RoutineId.Length > 0 && seen.Add(c.Id)))
            if (!baseline || chat.Running) runs.Add(chat.Id);
        var now = Waiting();
        // Only chats that started waiting since the last update notify. A chat that stays waiting
        // doesn't notify again.
        if (!baseline) foreach (var id in now.Where(id => !waiting.Contains(id)))
            if (RoutineChat(id) is { } chat) Notify(chat, "Die Routine braucht dich.");
        waiting = now;
    }

    private HashSet<string> Waiting() => state.Chats
        .Where(c => c.Waiting && c.RoutineId.Length > 0).Select(c => c.Id).ToHashSet();

    private Chat? RoutineChat(string id) => state.Chats
        .FirstOrDefault(c => c.Id == id && c.RoutineId.Length > 0);

    private void Notify(Chat chat, string what)
    {
        // While the app is in front the notice is dropped, not held back for later.
        if (inFront()) return;
        // The routine's name is used when it is found and not empty; otherwise the chat's title
        // is.
        var title = state.Routines.FirstOrDefault(r => r.Id == chat.RoutineId)?.Name is { Length: > 0 } name
            ? name : chat.Title;
        var route = new Route.Chat(chat.Id);
        // The click doesn't navigate directly; it goes through the UI's Post.
        notes.Show(new(title, what, () => state.Ui.Post(() => open(route))));
    }
}

// The command line that starts the app at login, and how to tell such a start.
public static class StartAtLoginCommand
{
    public const string Argument = "--autostart";

    // The command Windows runs at login — the launcher in quotes, so paths with spaces survive.
    public static string For(string launcher) => $"\"{launcher}\" {Argument}";

    /// <summary>
    /// An exact, case-sensitive match, so "--Autostart" doesn't count.
    /// </summary>
    public static bool LaunchedAtLogin(IEnumerable<string> args) => args.Contains(Argument, StringComparer.Ordinal);
}
