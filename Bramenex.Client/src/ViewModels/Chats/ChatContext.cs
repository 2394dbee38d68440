using System.IO;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Chats;
using Bramenex.Client.Navigation;
using Bramenex.Client.Platform;
using Bramenex.Client.Settings;
using Bramenex.Client.State;

namespace Bramenex.Client.ViewModels.Chats;

/// <summary>
/// What the chat screens share - the chats model (<see cref="ChatsModel"/>) and the OS
/// services and answer memory the pages ride on.
/// </summary>
public sealed class ChatContext : IChatActions
{
    private readonly ChatFileServices files;

    /// <summary>
    /// The settings key of the chats' recent folders - newest first, the "+" menu's
    /// quick choices. The folder still lives per chat; this is the client's memory of
    /// which have been chosen.
    /// </summary>
    public const string RecentFoldersKey = "recentFolders";
    private const int MaxRecentFolders = 5;

    public ChatContext(ChatsModel model, IDialogs dialogs)
    {
        Model = model;
        Dialogs = dialogs;
        files = ChatFileServices.None;
        Swept = Task.CompletedTask;
        Announcer = new NoAnnouncer();
        Checks = new FileChecks();
        // The hour is local time, so the greeting follows the user's own clock.
        Hour = () => DateTime.Now.Hour;
        Settings = new MemorySettings();
        FolderExists = Directory.Exists;
    }

    /// <summary>The chats model this context renders.</summary>
    public ChatsModel Model { get; }
    public AppState State => Model.State;
    public INavigator Nav => Model.Nav;
    public IDialogs Dialogs { get; }

    /// <summary>
    /// The file services behind attaching, pasting, and attachments - setting them with a data
    /// folder starts the one sweep over the pasted attachments.
    /// </summary>
    public ChatFileServices Files
    {
        get => files;
        init
        {
            files = value;
            // The sweep starts at most once: it is skipped without a data folder, or when the
            // model already holds a pasted store from an earlier context.
            if (value.DataDir.Length == 0 || Model.Pasted != null)
                return;
            var pasted = new PastedImages(Path.Combine(value.DataDir, "app", "attachments"));
            Model.Pasted = pasted;
            // The sweep runs on the thread pool; Swept lets callers await it, and it is already
            // complete when no sweep starts.
            Swept = Task.Run(pasted.Sweep);
        }
    }

    /// <summary>The one startup sweep over the pasted attachments, observably finished.</summary>
    public Task Swept { get; private set; }

    /// <summary>First-run setup the model picker's "setup" row raises; null until wired.</summary>
    public SetupModel? Setup { get; init; }

    /// <summary>The screen-reader announcer; silent bare.</summary>
    public IAnnouncer Announcer { get; init; }

    /// <summary>The disk checks the chat pages use.</summary>
    public FileChecks Checks { get; }

    /// <summary>The hour of day a new chat's welcome greets by - the clock.</summary>
    public Func<int> Hour { get; init; }

    public PageViewModel? Page(Route route) => route switch
    {
        Route.NewChat => new NewChatPageViewModel(this),
        Route.Chat chat => new ChatPageViewModel(this, chat.Id),
        _ => null
    };

    /// <summary>The folder picker the input's "from a folder" row runs - null (no such service) keeps the row disabled.</summary>
    public IFilePicker? Picker { get; init; }

    /// <summary>The answer memory behind a connector approval's "always" guard - the empty in-memory store bare.</summary>
    public IAppSettings Settings { get; init; }

    /// <summary>Whether a path still exists as a directory - the picker's missing-folder check.</summary>
    public Func<string, bool> FolderExists { get; init; }

    // The actions' own words, surfaced for the shell's hover tips.
    public string RenameText => ChatTexts.Chat_Rename;
    public string DeleteText => ChatTexts.Chat_Delete;
    public string ArchiveText => ChatTexts.Chat_Archive;
    public string RestoreText => ChatTexts.Chat_Restore;

    /// <summary>Archives or restores a chat - a failure is said as by <see cref="Said"/>.</summary>
    public Task ArchiveAsync(string chatId, bool on) => Said(chatId, Model.ArchiveAsync(chatId, on));

    /// <summary>
    /// Says a model failure for a chat whose page is not open in a modal, consuming the alert.
    /// </summary>
    private async Task Said(string chatId, Task<bool> action)
    {
        if (await action)
            return;
        // A chat left open carries the failure as the chat screen's own message - the shown
        // chat's page consumes the alert.
        if (Nav.Current is Route.Chat open && open.Id == chatId)
            return;
        if (Model.Alert is not { } warning)
            return;
        // The alert is cleared before the modal, so the failure is said once and not again by a
        // later call.
        Model.Alert = null;
        await Dialogs.ConfirmAsync(new Confirmation(ChatTexts.Chat_FailedTitle, warning, ChatTexts.Chat_FailedOk));
    }

    /// <summary>
    /// The recent folders, newest first - the order the "+" menu lists. The memory rides
    /// the client settings; a dead path only fails to show, it is kept.
    /// </summary>
    public IReadOnlyList<string> RecentFolders =>
        Settings.Get(RecentFoldersKey).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    public async Task<bool> SetFolderAsync(string chatId, string path)
    {
        bool accepted;
        accepted = await Model.SetFolderAsync(chatId, path);
        // An empty path, or a choice the model refused, is never added to the recents.
        if (accepted && path.Length > 0)
        {
            // A folder moves to the recent row's front without a duplicate - only an
            // accepted choice is remembered.
            Settings.Set(
                RecentFoldersKey,
                string.Join('\n', RecentFolders.Where(f => f != path).Prepend(path).Take(MaxRecentFolders)));
        }
        return accepted;
    }

    /// <summary>Names a chat - the rename dialog's prefilled, trimmed name; a blank name needs no round trip.</summary>
    public async Task RenameAsync(string chatId)
    {
        var name = (await Dialogs.PromptAsync(
            ChatTexts.Rename_Title, ChatTexts.Rename_Label,
            Model.Chat(chatId)?.Title ?? "", ChatTexts.Rename_Confirm))?.Trim();
        // A cancelled prompt (null) or a blank name makes no rename call.
        if (name is { Length: > 0 })
            await Said(chatId, Model.RenameAsync(chatId, name));
    }

    /// <summary>Deletes a chat after its confirmation - navigation belongs to whoever is watching; a failure is said by a modal.</summary>
    public async Task DeleteAsync(string chatId)
    {
        if (await Dialogs.ConfirmAsync(new Confirmation(
                ChatTexts.Delete_Title, ChatTexts.Delete_Message, Texts.Common_Delete, true, true)))
            await Said(chatId, Model.DeleteAsync(chatId));
    }
}
