/*
 * Shows one memory tool call as a chat line and lets the person undo it. Update rebuilds the line
 * from the server's memory through ChatRules.MemoryLineOf, and it clears the undone mark only when
 * the line really changed. Update also decides whether the one-time intro shows. Undo either
 * deletes the entry the line names or adds the call's content back as a note. Busy keeps Undo from
 * running twice at once. OpenMemory and Understood both store the settings key, so the next Update
 * hides the intro.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Chats;
using Bramenex.Client.Navigation;
using Bramenex.Client.Settings;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Chats;

// What the agent did for memory, as the chat says it.
public sealed partial class MemoryLineViewModel : ObservableObject
{
    // The settings key behind the one-time note; a chat reads it to know
    // whether it should announce the pane.
    public const string IntroSeenKey = "memoryIntroSeen";

    private ChatContext ctx;
    private ToolCall call;

    public MemoryLineViewModel(ChatContext ctx, ToolCall call)
    {
        this.ctx = ctx;
        this.call = call;
        // Text reads empty until the first Update fills the line in.
        line = new MemoryLine("", false, false, null);
    }

    public string CallId => call.Id;

    public bool Remember => call.Name == "remember";

    private MemoryLine line;
    public string Text => line.Text;
    public bool Dimmed => line.Dimmed;

    /// <summary>
    /// Set after a successful undo and cleared only when Update sees a different line, so the undo
    /// button stays hidden while the server's account is unchanged.
    /// </summary>
    private bool undone;
    public bool CanUndo => line.Undo && !undone;

    public string UndoText => ChatTexts.Memory_Undo;
    public string UndoAccessibleName => UndoText + ": " + Text;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(UndoCommand))]
    public partial bool Busy { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    public partial string? Error { get; private set; }

    public bool HasError => Error is not null;

    [ObservableProperty] public partial bool ShowIntro { get; private set; }

    public string IntroTitle => ChatTexts.Memory_IntroTitle;
    public string IntroText => ChatTexts.Memory_IntroText;
    public string IntroOpenText => ChatTexts.Memory_IntroOpen;
    public string IntroOkText => ChatTexts.Memory_IntroOk;

    // Re-reads the server's account of what this call did, and keeps the
    // note shown during this client life after its undo changed the note.
    public void Update(Memory memory, bool intro)
    {
        var fresh = ChatRules.MemoryLineOf(call, memory);
        if (fresh != line)
        {
            line = fresh;
            undone = false;
            // An empty name tells bindings that every property may have changed, since Text,
            // Dimmed, CanUndo and UndoAccessibleName all come from line.
            OnPropertyChanged(string.Empty);
        }
        // Worked out on every Update, even when the line is unchanged, because the settings key
        // can be set by any note's Understood.
        ShowIntro = intro && Remember && !line.Dimmed &&
            ctx.Settings.Get(IntroSeenKey).Length == 0;
    }

    private bool CanRunUndo => !Busy;

    [RelayCommand(CanExecute = nameof(CanRunUndo))]
    private async Task Undo()
    {
        // Returns without touching Busy or Error when there is nothing to undo or no api.
        if (!CanUndo || ctx.State.Api is not { } api) return;
        Busy = true;
        Error = null;
        try
        {
            // With an entry id, the undo deletes that note. Without one, it adds the call's
            // content back as a note.
            if (line.EntryId is { } id) await api.DeleteNoteAsync(id);
            else await api.AddNoteAsync(call.Content);
            // Reached only on success, so a failed attempt leaves the button for a retry.
            undone = true;
            OnPropertyChanged(nameof(CanUndo));
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Error = SettingsRules.NoteError(e);
        }
        finally { Busy = false; }
    }

    [RelayCommand]
    private void OpenMemory()
    {
        Understood();
        ctx.Nav.Navigate(new Route.Settings(SettingsPane.Memory));
    }

    [RelayCommand]
    private void Understood()
    {
        // Any non-empty value makes ShowIntro false on every later Update.
        ctx.Settings.Set(IntroSeenKey, "1");
        ShowIntro = false;
    }
}
