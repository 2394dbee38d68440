/*
 * Exercises the chat jobs through the program's own composition and Avalonia headless views,
 * against the coworkd core. Each test calls OpenChat, which runs AppTest.Start (core ready, one
 * connection added, welcome finished), navigates to a new chat and waits for its page to finish
 * loading. Send sets the composer's text and clicks the send button. It then waits either for a
 * settled, non-empty answer or only for the turn to start, which tests use when an approval will
 * hold the turn. Checks read the visual tree: Texts gathers the visible TextBlock contents, and
 * Until polls with a layout pass each time.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using Bramenex.Client;
using Bramenex.Client.Chats;
using Bramenex.Client.Navigation;
using Bramenex.Client.State;
using Bramenex.Client.Wire;
using Bramenex.Client.ViewModels;
using Bramenex.Client.ViewModels.Chats;
using Bramenex.Ui.Views.Chats;
using Microsoft.Extensions.DependencyInjection;

namespace Bramenex.Ui.Tests;

/// <summary>The chat jobs through the program's own composition and views, against the stand-in core.</summary>
public sealed class ChatViewsTests() : AppTest("bramenex-chats-")
{
    [AvaloniaFact]
    public async Task A_new_chat_opens_its_page_with_the_starters()
    {
        var page = await OpenChat();

        // Starters is the named list of opener buttons shown on the empty chat.
        var starters = page.FindControl<ItemsControl>("Starters")!;
        Assert.True(starters.IsEffectivelyVisible);
        // The first starter writes the letter opener into the composer.
        Click(Buttons(starters).First());
        // The composer now holds the resource text for the letter opener, not anything the test
        // typed.
        Assert.Equal(ChatTexts.Starter_LetterText, Vm(page).Chat.Composer.Text);
    }

    [AvaloniaFact]
    public async Task Enter_sends_the_message_as_a_bubble_and_the_reply_settles_as_markdown()
    {
        var page = await OpenChat();
        var box = page.GetVisualDescendants().OfType<TextBox>().First(b => b.Name == "Box");
        box.Text = "Hallo Bramenex";
        box.Focus();
        // Enter on the focused box sends, delivered as a key press through the headless window.
        window!.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);

        // The core echoes the message back in its reply; the wait also needs the turn to have
        // stopped.
        await Until(() => Texts(page).Any(t => t.Contains("Du hast geschrieben: „Hallo Bramenex“.")) && !Vm(page).Chat.Running);
        // The sent message sits in a border with the class you.
        Assert.Contains(page.GetVisualDescendants().OfType<Border>(), b => b.Classes.Contains("you") && Texts(b).Contains("Hallo Bramenex"));
        Assert.Contains(page.GetVisualDescendants().OfType<MarkdownView>(), m => m.IsEffectivelyVisible && Texts(m).Any(t => t.Contains("Du hast geschrieben")));
        // The composer is cleared after a send.
        Assert.Equal("", Vm(page).Chat.Composer.Text);
    }

    [AvaloniaFact]
    public void Markdown_shows_headings_lists_code_tables_and_links()
    {
        // One sample of each block kind: a heading, a two-level list, fenced code, a table with a
        // header and one row, and a link.
        var view = new MarkdownView { Blocks = Markdown.Blocks("# Titel\n\n- eins\n  - zwei\n\n```\nx = 1\n```\n\n| a | b |\n|---|---|\n| 1 | 2 |\n\n[Seite](https://example.org)") };
        window = new Window { Content = view };
        window.Show();
        window.UpdateLayout();

        var texts = view.GetVisualDescendants().OfType<SelectableTextBlock>().ToList();
        // The heading renders in a larger font than body text.
        Assert.True(texts.First(t => Text(t) == "Titel").FontSize > texts.First(t => Text(t) == "eins").FontSize);
        // A top-level item starts at the left edge; each level below indents by 18.
        var bullets = view.GetVisualDescendants().OfType<TextBlock>().Where(t => t.Text == "•").ToList();
        // Bullet X positions are measured relative to the view: 0 for eins, 18 for zwei.
        Assert.Equal([0d, 18d], bullets.Select(b => b.TranslatePoint(default, view)!.Value.X));
        // A fenced block is monospaced, in a box of its own.
        var code = texts.First(t => t.Text == "x = 1");
        Assert.Contains("monospace", code.FontFamily.ToString());
        Assert.NotNull(Assert.IsType<Border>(code.Parent).Background);
        // The table becomes a grid of two columns and two rows, the header plus one data row.
        Assert.Contains(view.GetVisualDescendants().OfType<Grid>(), g => g.ColumnDefinitions.Count == 2 && g.RowDefinitions.Count == 2);
        Assert.Contains(view.GetVisualDescendants().OfType<HyperlinkButton>(), l => l.NavigateUri == new Uri("https://example.org"));
    }

    [AvaloniaFact]
    public async Task The_steps_row_opens_on_its_thought_and_closes_again()
    {
        var page = await OpenChat();
        // The core's answer to this five-word message carries a thought step that counts its
        // words.
        await Send(page, "Wie geht es dir heute");
        var steps = page.GetVisualDescendants().OfType<ExpandButton>().First(b => b.Classes.Contains("steps"));

        Click(steps);
        // Expanding the row shows the thought text.
        await Until(() => Texts(page).Any(t => t.Contains("Die Nachricht hat 5 Wörter.")));
        Assert.True(steps.IsExpanded);
        Click(steps);
        // Collapsing it drops the thought text from the visible texts again.
        await Until(() => !steps.IsExpanded && !Texts(page).Any(t => t.Contains("Die Nachricht hat 5 Wörter.")));
    }

    [AvaloniaFact]
    public async Task An_allowed_write_shows_as_a_file_card_that_opens_the_preview()
    {
        var page = await OpenChat();
        var folder = Directory.CreateDirectory(Path.Combine(dataDir, "work")).FullName;
        // Sets the chat's work folder, which is where the allowed file is expected to appear.
        Assert.True(await services!.GetRequiredService<ChatContext>().SetFolderAsync(Vm(page).Id, folder));
        // With settle false, Send waits only for the turn to run, because the turn stops at an
        // approval.
        await Send(page, "Schreibe notiz.txt: Milch und Brot", settle: false);

        // Allow is clicked as soon as the approval buttons appear.
        Click(await Find<Button>(page, b => b.Content as string == ChatTexts.Approval_Allow));
        var card = await Find<Border>(page, b => b.Classes.Contains("fileCard") && Texts(b).Contains("notiz.txt"));
        // The file on disk holds the text after the colon.
        Assert.Equal("Milch und Brot", File.ReadAllText(Path.Combine(folder, "notiz.txt")));

        // The card's body button opens the preview panel, which shows the file's content.
        Click(card.GetVisualDescendants().OfType<Button>().First(b => b.Classes.Contains("fileCardBody")));
        var preview = page.FindControl<PreviewPanelView>("PreviewPanel")!;
        await Until(() => preview.IsEffectivelyVisible && Texts(preview).Contains("Milch und Brot"));
    }

    [AvaloniaFact]
    public async Task A_denied_write_writes_nothing()
    {
        var page = await OpenChat();
        var folder = Directory.CreateDirectory(Path.Combine(dataDir, "work")).FullName;
        await services!.GetRequiredService<ChatContext>().SetFolderAsync(Vm(page).Id, folder);
        await Send(page, "Schreibe notiz.txt: Milch", settle: false);

        Click(await Find<Button>(page, b => b.Content as string == ChatTexts.Approval_Deny));
        // Denying lets the turn finish with the refusal text, and no file is created.
        await Until(() => !Vm(page).Chat.Running && Texts(page).Any(t => t.Contains("Gut, ich schreibe notiz.txt nicht.")));
        Assert.False(File.Exists(Path.Combine(folder, "notiz.txt")));
    }

    [AvaloniaFact]
    public async Task A_connector_call_allowed_always_runs_and_keeps_the_tool_allowed()
    {
        var page = await OpenChat();
        var state = services!.GetRequiredService<AppState>();
        // Adds a connector; the composer's connector menu then lists it as its single row.
        await state.Api!.AddConnectorAsync("Kalender", "https://kalender.example.org/mcp", "geheim");
        var menu = Vm(page).Chat.Composer.Menus.Connectors;
        await Until(() => menu.Rows.Count == 1);
        // Running the row's command makes the connector active for this chat.
        menu.Rows[0].Command!.Execute(menu.Rows[0].Parameter);
        await Until(() => menu.Active);
        await Send(page, "Frag Kalender: kalender_schreiben Termin morgen", settle: false);

        Click(await Find<Button>(page, b => b.Content as string == ChatTexts.Approval_Always));
        await Until(() => !Vm(page).Chat.Running && Texts(page).Any(t => t.Contains("Ich habe Kalender: kalender_schreiben")));
        // Always stores allow for that tool in the connector's permissions.
        Assert.Equal("allow", state.Connectors.Single().Permissions.GetValueOrDefault("kalender_schreiben"));
    }

    [AvaloniaFact]
    public async Task A_send_in_a_chat_whose_connection_was_removed_offers_the_setup_link()
    {
        var page = await OpenChat();
        var state = services!.GetRequiredService<AppState>();
        // The chat's model is on a second connection: with none left the welcome would come back.
        var second = await state.Api!.AddConnectionAsync(new Client.Wire.Bodies.NewConnection("Zweite", "openai", "", "sk-zwei"));
        // A model id is the connection id and the model name joined by a slash; picking one on the
        // second connection ties the chat to it.
        await Vm(page).Chat.Composer.ChooseModelCommand.ExecuteAsync(second.Id + "/schnell");
        // Deleting that connection leaves the chat's model without a connection.
        await state.Api.DeleteConnectionAsync(second.Id);
        Vm(page).Chat.Composer.Text = "Hallo";
        Click(page.GetVisualDescendants().OfType<Button>().First(b => b.Name == "SendButton"));

        Click(await Find<Button>(page, b => b.Content as string == ChatTexts.Error_SetUpConnection && b.IsEffectivelyVisible));
        // The error's button navigates to the models pane of the settings.
        Assert.Equal(new Route.Settings(SettingsPane.Models), services.GetRequiredService<INavigator>().Current);
    }

    [AvaloniaFact]
    public async Task A_remembered_note_shows_in_the_chat_and_its_undo_takes_it_back()
    {
        var page = await OpenChat();
        var state = services!.GetRequiredService<AppState>();
        // Memory is switched on, so the reply to this message can store a note.
        await state.Api!.SetMemoryEnabledAsync(true, default);
        await Send(page, "Merk dir Milch kaufen");

        Click(await Find<HyperlinkButton>(page, b => b.Content as string == ChatTexts.Memory_Undo && b.IsEffectivelyVisible));
        // Undo takes the note out of the state's memory.
        await Until(() => state.Memory.Entries.Count == 0);
    }

    [AvaloniaFact]
    public async Task The_stop_button_ends_a_turn_that_waits()
    {
        var page = await OpenChat();
        var folder = Directory.CreateDirectory(Path.Combine(dataDir, "work")).FullName;
        await services!.GetRequiredService<ChatContext>().SetFolderAsync(Vm(page).Id, folder);
        // The write waits for approval, so the turn stays running and the stop button shows.
        await Send(page, "Schreibe notiz.txt: Milch", settle: false);
        var stop = page.GetVisualDescendants().OfType<Button>().First(b => b.Name == "StopButton");
        await Until(() => stop.IsEffectivelyVisible);

        Click(stop);
        // Stopping ends the turn and hides the button.
        await Until(() => !Vm(page).Chat.Running && !stop.IsVisible);
    }

    [AvaloniaFact]
    public async Task An_attached_file_shows_as_a_chip_and_its_remove_drops_it()
    {
        var page = await OpenChat();
        var file = Path.Combine(dataDir, "brief.txt");
        File.WriteAllText(file, "Hallo");
        // AddFiles reports success for a file that exists.
        Assert.True(await Vm(page).Chat.Composer.AddFiles([file]));

        var chips = page.GetVisualDescendants().OfType<ItemsControl>().First(c => c.Name == "Chips");
        await Until(() => chips.IsEffectivelyVisible && Texts(chips).Contains("brief.txt"));
        Click(Buttons(chips).First(b => b.Classes.Contains("chipRemove")));
        // Removing the only chip empties the list, and the chips control hides.
        await Until(() => !chips.IsVisible);
        Assert.Empty(Vm(page).Chat.Composer.Attachments);
    }

    [AvaloniaFact]
    public async Task A_send_that_fails_keeps_the_draft_and_says_why()
    {
        var page = await OpenChat();
        var file = Path.Combine(dataDir, "weg.txt");
        File.WriteAllText(file, "bald weg");
        await Vm(page).Chat.Composer.AddFiles([file]);
        // The attachment is gone by the time of sending, so the send fails.
        File.Delete(file);
        Vm(page).Chat.Composer.Text = "Lies das";
        Click(page.GetVisualDescendants().OfType<Button>().First(b => b.Name == "SendButton"));

        var error = await Find<FluentAvalonia.UI.Controls.FAInfoBar>(page, b => b.Name == "TurnError" && b.IsEffectivelyVisible);
        Assert.False(string.IsNullOrEmpty(error.Message));
        // The draft text and the attachment both stay for another try.
        Assert.Equal("Lies das", Vm(page).Chat.Composer.Text);
        Assert.Single(Vm(page).Chat.Composer.Attachments);
    }

    [AvaloniaFact]
    public async Task The_mode_menu_switches_the_chat_to_auto()
    {
        var page = await OpenChat();
        var menus = Vm(page).Chat.Composer.Menus;
        // The mode button is found by its Tag.
        var mode = page.GetVisualDescendants().OfType<ExpandButton>().First(b => b.Tag as string == "Mode");
        Assert.True(mode.IsEffectivelyVisible);

        var auto = menus.Mode.Rows.First(r => r.Title == ChatTexts.Mode_Auto);
        auto.Command!.Execute(auto.Parameter);
        // Both the chat's Auto flag and the menu title follow the chosen row.
        await Until(() => Vm(page).Chat.Chat.Auto && menus.Mode.Title == ChatTexts.Mode_Auto);
    }

    [AvaloniaFact]
    public async Task Archive_and_restore_from_the_page_menu()
    {
        var page = await OpenChat();
        // Sends and settles one exchange first, then archives and restores through the page view
        // model's commands.
        await Send(page, "Etwas für später");
        var vm = Vm(page);

        vm.ArchiveCommand.Execute(null);
        await Until(() => vm.IsArchived);
        vm.RestoreCommand.Execute(null);
        await Until(() => !vm.IsArchived);
    }

    // ---- helpers ----

    private async Task<ChatPageView> OpenChat()
    {
        // Start leaves the core ready, a connection added and the welcome closed.
        await Start();
        services!.GetRequiredService<INavigator>().Navigate(new Route.NewChat());
        // Waits for a chat page whose chat has finished loading.
        return await Find<ChatPageView>(window!, p => p.DataContext is ChatPageViewModel { Chat.IsLoading: false });
    }

    private async Task Send(ChatPageView page, string text, bool settle = true)
    {
        Vm(page).Chat.Composer.Text = text;
        Click(page.GetVisualDescendants().OfType<Button>().First(b => b.Name == "SendButton"));
        // A settled wait needs a non-empty settled answer and the turn no longer running;
        // otherwise it waits only for the turn to start.
        if (settle) await Until(() => Vm(page).Chat.Rows.OfType<AnswerRowViewModel>().Any(a => a.Settled && a.Text.Length > 0) && !Vm(page).Chat.Running);
        else await Until(() => Vm(page).Chat.Running);
    }

    private static ChatPageViewModel Vm(ChatPageView page) => (ChatPageViewModel)page.DataContext!;

    /// <summary>
    /// Joins the Run inlines when there are any, otherwise reads Text; other inline kinds are
    /// skipped.
    /// </summary>
    private static string Text(TextBlock t) => t.Inlines is { Count: > 0 } inlines ? string.Concat(inlines.OfType<Avalonia.Controls.Documents.Run>().Select(r => r.Text)) : t.Text ?? "";

    /// <summary>
    /// Only effectively visible blocks count, so collapsed or hidden text drops out.
    /// </summary>
    private static List<string> Texts(Visual root) =>
        root.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(Text).ToList();

    /// <summary>
    /// On a timeout, names the shell's current page, a new-chat page's error and the user controls
    /// in the window.
    /// </summary>
    protected override string Where() => window?.DataContext is ShellViewModel shell
        ? $"page {shell.Page?.GetType().Name} ({(shell.Page as NewChatPageViewModel)?.Error}), content {string.Join(",", window.GetVisualDescendants().OfType<UserControl>().Select(c => c.GetType().Name))}"
        : "";
}
