/*
 * Exercises the routines page's view models against a core seeded with one paused routine,
 * "kaputt", that has no name. InitializeAsync seeds the data directory, starts a session and waits
 * until state holds that routine and the builtin agent. It then takes the page from
 * RoutinesContext for Route.Routines. Tests add a second routine through Morgenpost, queue Dialogs
 * answers before any command that asks, and poll with ui.Until for changes that reach the page
 * only after the core echoes them back.
 */
using Bramenex.Client.Background;
using Bramenex.Client.Chats;
using Bramenex.Client.Core;
using Bramenex.Client.Navigation;
using Bramenex.Client.Platform;
using Bramenex.Client.Routines;
using Bramenex.Client.State;
using Bramenex.Client.ViewModels.Routines;
using Bramenex.Client.Wire;

namespace Bramenex.Core.Tests;

/// <summary>
/// The jobs of the routines page, through its view models against the stand-in core, whose records
/// start with one paused routine the core refuses to save again (it has no name).
/// </summary>
public sealed class RoutineJobsTests : IAsyncLifetime
{
    private readonly string dataDir = Directory.CreateTempSubdirectory("coworkd-").FullName;
    private readonly InlineUi ui = new();
    private readonly Navigator nav = new();
    private readonly Dialogs dialogs = new();
    private CoreSession session = null!;
    private AppState state = null!;
    private RoutinesPageViewModel page = null!;

    public async Task InitializeAsync()
    {
        // Without a Name the core refuses every save of this routine. The switch test relies on
        // that refusal.
        var seeded = new CoreState { Routines = [new Routine { Id = "kaputt", Prompt = "Aufräumen", Enabled = false }] };
        TestCore.Seed(dataDir, seeded);
        (state, session) = TestCore.Session(dataDir, ui);
        session.Start();
        // BuiltinAgent must be present because Morgenpost assigns its Id to the new routine.
        await ui.Until(() => state.Phase == CorePhase.Ready && state.Routines.Count == 1 && state.BuiltinAgent is not null);
        // Joined as the program joins it: the shell asks the context for the page of Route.Routines.
        page = (RoutinesPageViewModel)new RoutinesContext(state, nav, dialogs).Page(new Route.Routines())!;
    }

    public async Task DisposeAsync()
    {
        // The page is disposed before the session stops.
        page.Dispose();
        await session.StopAsync(TimeSpan.FromSeconds(5));
        Directory.Delete(dataDir, recursive: true);
    }

    /// <summary>
    /// Saves straight through the API rather than the page and waits until the page shows two rows:
    /// the seeded one plus this one. This shows that rows follow state.
    /// </summary>
    private async Task<RoutineRowViewModel> Morgenpost()
    {
        await state.Api!.SaveRoutineAsync(new Routine { Name = "Morgenpost", Prompt = "Was steht heute an?", AgentId = state.BuiltinAgent!.Id });
        await ui.Until(() => page.Rows.Count == 2);
        return page.Rows.Single(r => r.Name == "Morgenpost");
    }

    [Fact]
    public async Task A_new_routine_without_a_name_shows_the_error_and_saves_once_named()
    {
        await ui.Enter();
        page.NewCommand.Execute(null);
        var editor = page.Editor!;
        (editor.Name, editor.Prompt, editor.IsWeekly) = (" ", "Fasse meine Mails zusammen.", true);
        Assert.False(editor.SaveCommand.CanExecute(null));
        // Pressed anyway: the core refuses and the form stays open with the error.
        await editor.SaveCommand.ExecuteAsync(null);
        Assert.NotNull(editor.Error);
        Assert.Same(editor, page.Editor);

        // Once named, saving closes the editor, which sets page.Editor to null, and the new row
        // arrives from state.
        editor.Name = "Wochenpost";
        await editor.SaveCommand.ExecuteAsync(null);
        Assert.Null(page.Editor);
        await ui.Until(() => page.Rows.Count == 2);
        // The row's line joins the schedule text with the agent's name. A weekly routine with
        // nothing else set reads as Monday at 8:00.
        Assert.Equal("Jeden Montag um 8:00 Uhr · Bramenex", page.Rows.Single(r => r.Name == "Wochenpost").Line);
    }

    [Fact]
    public async Task Run_now_opens_the_runs_chat_and_it_is_answered()
    {
        await ui.Enter();
        using var chats = new ChatsModel(state, nav);
        // Running now navigates to the run's chat, so its id is read from the current route.
        await page.RunNowCommand.ExecuteAsync(await Morgenpost());
        var id = ((Route.Chat)nav.Current).Id;
        // The run's chat comes in running; once its turn is over, opening it shows the answer.
        await ui.Until(() => state.Chats.Any(c => c.Id == id && !c.Running));
        ChatTranscript transcript = null!;
        // Open runs inside ui.InvokeAsync rather than directly from the test.
        await ui.InvokeAsync(() => transcript = chats.Open(id));
        await ui.Until(() => transcript.Messages.Any(m => m.Role == MessageRole.Assistant
            && m.Text?.Contains("Was steht heute an?") == true));
        // HasResult on the row turns true once the finished run is reported.
        await ui.Until(() => page.Rows.Single(r => r.Name == "Morgenpost").HasResult);
    }

    [Fact]
    public async Task The_switch_pauses_and_resumes_and_a_refused_save_puts_it_back()
    {
        await ui.Enter();
        (await Morgenpost()).Enabled = false;
        await ui.Until(() => !state.Routines.Single(r => r.Name == "Morgenpost").Enabled);
        page.Rows.Single(r => r.Name == "Morgenpost").Enabled = true;
        await ui.Until(() => state.Routines.Single(r => r.Name == "Morgenpost").Enabled);

        var refused = page.Rows.Single(r => r.Routine.Id == "kaputt");
        // Enabling "kaputt" is refused because it has no name. The page raises Alert and the row's
        // switch falls back to false.
        refused.Enabled = true;
        await ui.Until(() => page.Alert is not null);
        Assert.False(page.Rows.Single(r => r.Routine.Id == "kaputt").Enabled);
    }

    [Fact]
    public async Task Deleting_asks_first_from_the_list_and_from_the_editor()
    {
        await ui.Enter();
        var row = await Morgenpost();
        // The queued false declines the confirmation, so both routines remain.
        dialogs.Answers.Enqueue(false);
        await page.DeleteCommand.ExecuteAsync(row);
        Assert.Equal(2, state.Routines.Count);

        page.EditCommand.Execute(row);
        dialogs.Answers.Enqueue(true);
        await page.Editor!.DeleteCommand.ExecuteAsync(null);
        Assert.Null(page.Editor);
        await ui.Until(() => page.Rows.Count == 1);
        // The list and the editor both asked, with identical wording.
        Assert.Equal(["Routine „Morgenpost“ löschen?", "Routine „Morgenpost“ löschen?"], dialogs.Asked);
    }

    [Fact]
    public async Task A_finished_run_raises_a_notice_while_the_window_is_not_in_front_and_it_opens_the_chat()
    {
        await ui.Enter();
        var notes = new Recording();
        var opened = new List<Route>();
        // Because inFront always returns false, the notifier treats the window as in the
        // background. Opening a notice passes its route to opened.Add.
        using var notifier = new RoutineNotifier(state, notes, opened.Add, inFront: () => false);
        // RunRoutineAsync returns the run's chat id, which the notice's Open must route to.
        var id = await state.Api!.RunRoutineAsync((await Morgenpost()).Routine.Id);

        await ui.Until(() => notes.Shown.Count == 1);
        Assert.Equal(("Morgenpost", RoutineTexts.NoticeDone), (notes.Shown[0].Title, notes.Shown[0].Text));
        notes.Shown[0].Open!();
        Assert.Equal([new Route.Chat(id)], opened);
    }

    /// <summary>
    /// Collects notices in Shown instead of displaying them.
    /// </summary>
    private sealed class Recording : INotifications
    {
        public readonly List<Notice> Shown = [];

        public void Show(Notice notice) => Shown.Add(notice);
    }
}
