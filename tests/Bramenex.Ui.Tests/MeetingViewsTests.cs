/*
 * Drives the meeting workflow through the real views in a headless window. Each test starts the
 * app and gets where it needs by clicking buttons and typing text, then checks both view-model
 * state and what the visual tree shows. ToReview is the shared path used by five of the six tests.
 * It creates a meeting titled "Teamrunde", records with consent, sets up speech models if the
 * button appears, processes the take, and returns a ReviewView that holds segments. The list test
 * instead creates its two meetings through MeetingsModel. Where supplies the meeting page's
 * status, step type and notice for a timed-out wait.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Bramenex.Client.Meetings;
using Bramenex.Client.Navigation;
using Bramenex.Client.State;
using Bramenex.Client.ViewModels;
using Bramenex.Client.ViewModels.Meetings;
using Bramenex.Ui.Views.Meetings;
using Microsoft.Extensions.DependencyInjection;

namespace Bramenex.Ui.Tests;

/// <summary>The meeting jobs through the program's own composition and views, against the stand-in
/// core, with the project's FakeRecorder as the microphone.</summary>
public sealed class MeetingViewsTests() : AppTest("bramenex-meetings-")
{
    [AvaloniaFact]
    public async Task A_new_meeting_is_recorded_with_consent_transcribed_and_reviewed()
    {
        // The review only exists after recording and processing, so every check below looks at a
        // transcript produced by that run.
        var review = await ToReview();

        // Fields must hold at least one extracted field, and transcript lines are the
        // SelectableTextBlocks carrying the "segmentText" class.
        Assert.NotEmpty(Vm(review).Fields!);
        Assert.NotEmpty(review.GetVisualDescendants().OfType<SelectableTextBlock>().Where(b => b.Classes.Contains("segmentText")));
    }

    [AvaloniaFact]
    public async Task A_selected_field_marks_its_lines_and_an_edit_is_committed_with_enter()
    {
        var review = await ToReview();
        // The last card whose field is Editable is taken, because not every card allows editing;
        // Last throws if none does.
        var card = review.GetVisualDescendants().OfType<FieldCard>().Last(c => c.DataContext is FieldItemViewModel { Editable: true });
        var field = (FieldItemViewModel)card.DataContext!;

        // Running the card's Command selects it; the condition then needs both IsSelected and at
        // least one Border with the "marked" class somewhere in the review.
        card.Command!.Execute(null);
        await Until(() => card.IsSelected && review.GetVisualDescendants().OfType<Border>().Any(b => b.Classes.Contains("marked")));

        card.EditCommand!.Execute(null);
        // The editor is matched by name and effective visibility, so the text goes into the editor
        // that EditCommand just revealed.
        var editor = await Find<TextBox>(card, b => b.Name == "Editor" && b.IsEffectivelyVisible);
        editor.Text = "Budget 2027";
        // Focus puts the editor in line for the Enter press sent through the window; success means
        // the field holds the typed value and Editing is false again.
        editor.Focus();
        window!.KeyPressQwerty(Avalonia.Input.PhysicalKey.Enter, Avalonia.Input.RawInputModifiers.None);
        await Until(() => field is { Value: "Budget 2027", Editing: false });
    }

    [AvaloniaFact]
    public async Task A_marked_transcript_word_goes_to_the_glossary_from_the_context_menu()
    {
        var review = await ToReview();
        var line = review.GetVisualDescendants().OfType<SelectableTextBlock>().First(b => b.Classes.Contains("segmentText"));
        line.SelectionStart = 0;
        // Selecting from 0 to the first space marks the first word; for a line "Anna sagt ja"
        // SelectionEnd becomes 4 and the selection is "Anna".
        line.SelectionEnd = line.Text!.IndexOf(' ');
        var menu = (MenuFlyout)line.ContextFlyout!;
        menu.ShowAt(line);
        // The flyout is shown at the line first, then its second MenuItem (index 1) is clicked by
        // raising ClickEvent directly.
        menu.Items.OfType<MenuItem>().ElementAt(1).RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

        var glossary = await Find<GlossaryTermView>(window!, v => v.IsEffectivelyVisible);
        var vm = (GlossaryTermViewModel)glossary.DataContext!;
        // The glossary view model's Heard must equal exactly the selected word, the same slice
        // taken up to the first space.
        Assert.Equal(line.Text[..line.Text.IndexOf(' ')], vm.Heard);
        vm.Term = "Sprecherin";
        await vm.AddCommand.ExecuteAsync(null);
        // Offers must be true once the term has been added and before reevaluation runs.
        Assert.True(vm.Offers);

        // Evaluated again, the lines carry the term, and what was heard stays to switch to.
        await vm.ReevaluateCommand.ExecuteAsync(null);
        // A ReviewView with ShowSwitch set is searched for anew, and its first segment must begin
        // with the new term followed by a space.
        var again = await Find<ReviewView>(window!, v => v.DataContext is ReviewViewModel { ShowSwitch: true });
        Assert.StartsWith("Sprecherin ", Vm(again).Segments[0].Text);
    }

    [AvaloniaFact]
    public async Task Export_writes_the_document_into_the_folder_and_the_done_screen_offers_it()
    {
        var review = await ToReview();
        // The export folder sits under the test's data directory so the written path can be
        // checked against it.
        var folder = Directory.CreateDirectory(Path.Combine(dataDir, "Dokumente")).FullName;
        await services!.GetRequiredService<MeetingsModel>().SetSettingsAsync(folder: folder);

        // The export button is clicked only once it is effectively enabled after the folder
        // setting.
        await Until(() => review.FindControl<Button>("ExportButton")!.IsEffectivelyEnabled);
        Click(review.FindControl<Button>("ExportButton")!);
        var done = await Find<DoneView>(window!, _ => true);

        var path = done.FindControl<SelectableTextBlock>("DocumentPath")!.Text!;
        Assert.StartsWith(folder, path);
        Assert.True(File.Exists(path));
        // The "Gone" notice must stay hidden, since the exported file exists.
        Assert.False(done.FindControl<TextBlock>("Gone")!.IsVisible);
    }

    [AvaloniaFact]
    public async Task A_deleted_recording_is_offered_neither_for_deleting_nor_for_processing_again()
    {
        await ToReview();
        // After ToReview the shell's Page is a MeetingPageViewModel; the cast throws otherwise.
        var page = (MeetingPageViewModel)((ShellViewModel)window!.DataContext!).Page!;
        Assert.True(page.CanDeleteAudio && page.CanProcessAgain);
        // What "Aufnahme löschen" does once confirmed.
        await services!.GetRequiredService<MeetingsModel>().DeleteAudioAsync(page.Id);
        // Both flags must turn false, so deleting and processing again are no longer offered.
        await Until(() => !page.CanDeleteAudio && !page.CanProcessAgain);
    }

    [AvaloniaFact]
    public async Task The_list_narrows_by_search_and_opens_a_meeting()
    {
        await Start();
        var meetings = services!.GetRequiredService<MeetingsModel>();
        // Two meetings with an empty second argument and a null third; only the titles matter for
        // the search.
        await meetings.CreateAsync("Teamrunde", "", null);
        await meetings.CreateAsync("Kundengespräch", "", null);
        services!.GetRequiredService<INavigator>().Navigate(new Route.Meetings());
        // The list is used only once it shows exactly the two created rows.
        var list = await Find<MeetingsPageView>(window!, p => ((MeetingsPageViewModel)p.DataContext!).Rows.Count == 2);

        // "kunden" in lower case must narrow the two rows to one, so the search has to match
        // "Kundengespräch" regardless of case.
        list.FindControl<TextBox>("SearchBox")!.Text = "kunden";
        await Until(() => ((MeetingsPageViewModel)list.DataContext!).Rows.Count == 1);
        list.FindControl<TextBox>("SearchBox")!.Text = "nichts davon";
        await Until(() => list.FindControl<TextBlock>("NoMatch")!.IsVisible);
        list.FindControl<TextBox>("SearchBox")!.Text = "team";
        // Rows are buttons with the "row" class; after "team" at least one must be present before
        // the first is clicked.
        await Until(() => Buttons(list).Any(b => b.Classes.Contains("row")));

        Click(Buttons(list).First(b => b.Classes.Contains("row")));
        var page = await Find<MeetingPageView>(window!, _ => true);
        // Opening the row leads to a MeetingPageView whose Title is the matching meeting.
        Assert.Equal("Teamrunde", ((MeetingPageViewModel)page.DataContext!).Title);
    }

    // ---- helpers ----

    /// <summary>New meeting, consent, a few seconds of the fake microphone, the speech setup, and the
    /// transcription: the way to the review, through the views.</summary>
    private async Task<ReviewView> ToReview()
    {
        await Start();
        services!.GetRequiredService<INavigator>().Navigate(new Route.Meetings());
        var list = await Find<MeetingsPageView>(window!, _ => true);
        // The new-meeting button is picked by comparing its Command with NewCommand and requiring
        // visibility, not by name.
        Click(Buttons(list).First(b => b.IsEffectivelyVisible && b.Command == ((MeetingsPageViewModel)list.DataContext!).NewCommand));

        var form = await Find<NewMeetingView>(list, v => v.IsEffectivelyVisible);
        form.FindControl<TextBox>("TitleBox")!.Text = "Teamrunde";
        Click(form.FindControl<Button>("CreateButton")!);

        var record = await Find<RecordStepView>(window!, _ => true);
        // Recording can only start after the visible consent box is checked.
        var agreed = await Find<CheckBox>(record, c => c.Name == "AgreedBox" && c.IsEffectivelyVisible);
        agreed.IsChecked = true;
        Click(await Find<Button>(record, b => b.Name == "StartButton"));
        await Until(() => record.FindControl<Button>("StopButton") is { IsEffectivelyVisible: true });
        var clock = record.FindControl<TextBlock>("Clock")!;
        // Stopping waits until the clock has moved past "0:00", so the take holds at least a
        // second of fake microphone input.
        await Until(() => clock.Text is not (null or "0:00"));
        Click(record.FindControl<Button>("StopButton")!);

        // Speech models still missing are set up from the recorder (processing waits until they are
        // ready), then the take is processed.
        await Until(() => Buttons(window!).Any(b => b.Name is "SetUpButton" or "ProcessButton" && b.IsEffectivelyVisible));
        // The set-up branch runs only when SetUpButton is visible, and the speech status must
        // reach Ready before ProcessButton is clicked.
        if (Buttons(window!).FirstOrDefault(b => b.Name == "SetUpButton" && b.IsEffectivelyVisible) is { } setUp)
        {
            Click(setUp);
            await Until(() => services!.GetRequiredService<AppState>().Speech.Status == Client.Wire.SpeechStatus.Ready);
        }
        Click(await Find<Button>(window!, b => b.Name == "ProcessButton" && b.IsEffectivelyVisible));
        // The returned view must already hold segments, which the tests that call it rely on.
        return await Find<ReviewView>(window!, v => v.DataContext is ReviewViewModel { Segments.Count: > 0 });
    }

    private static ReviewViewModel Vm(ReviewView view) => (ReviewViewModel)view.DataContext!;

    // Where a timed-out wait stood: the meeting's status, step and notice.
    protected override string Where() => (window?.DataContext as ShellViewModel)?.Page is MeetingPageViewModel meeting
        ? meeting.StatusText + " " + meeting.Step.GetType().Name + " " + meeting.Notice
        : (window?.DataContext as ShellViewModel)?.Page?.GetType().Name ?? "";
}
