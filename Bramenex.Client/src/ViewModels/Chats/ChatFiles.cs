/*
 * View models for files in a chat: attachments waiting to be sent, sent attachments that may show
 * a thumbnail, cards for files a chat wrote, and a row that groups those cards. ChatFileAccess
 * works out the roots a chat file can be reached under and asks ctx.Checks for its facts: cached
 * facts to draw with, and a fresh check before a file is opened or shown in its folder.
 * SentAttachmentViewModel and FilesRowViewModel subscribe to ctx.Checks.Changed and rebuild their
 * state under a lock. They raise one all-properties change outside the lock, and only when
 * something differs. Dispose removes those handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Chats;
using Bramenex.Client.Platform;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Chats;

// The tools a chat file answer needs, good when no picker is around
public sealed record ChatFileServices(
    IChatFilePicker Picker,
    IFileShell Shell,
    string DataDir,
    IPdfPages? Pdf = null,
    ILockedPages? Pages = null)
{
    /// <summary>
    /// The picker finds no files, a save copy gives null, and the shell knows no app, opens nothing
    /// and reports failure. Pdf and Pages stay null.
    /// </summary>
    public static ChatFileServices None { get; } = new(new Nothing(), new Nothing(), "");

    private sealed class Nothing : IChatFilePicker, IFileShell
    {
        public Task<IReadOnlyList<string>> OpenFilesAsync(string title) => Task.FromResult<IReadOnlyList<string>>([]);
        public Task<string?> SaveCopyAsync(string title, string suggestedName, string? startIn = null) => Task.FromResult<string?>(null);
        public string? AppName(string path) => null;
        public bool Open(string path) => false;
        public void ShowInFolder(string path) { }
    }
}

internal static class ChatFileAccess
{
    /// <summary>
    /// Null means the file cannot be reached from this chat. Facts turns that into FileFacts.Gone,
    /// Look leaves the file out, and Now returns null.
    /// </summary>
    public static IReadOnlyList<string>? Roots(ChatContext ctx, string chatId, ChatFile file)
    {
        var chat = ctx.Model.Chat(chatId);
        return !FileRules.Reachable(file, chat, ctx.Files.DataDir) ? null : FileRules.Roots(file, chat, ctx.Files.DataDir);
    }

    /// <summary>
    /// Reads the facts Checks already knows for these roots without waiting for a new check, so the
    /// answer can lag behind the disk.
    /// </summary>
    public static FileFacts Facts(ChatContext ctx, string chatId, ChatFile file) =>
        Roots(ctx, chatId, file) is { } roots ? ctx.Checks.Known(file.Path, roots) : FileFacts.Gone;

    /// <summary>
    /// Only reachable files are handed to Checks.Look, each with its roots. The again flag passes
    /// straight through, and Refresh sets it after a new write.
    /// </summary>
    public static void Look(ChatContext ctx, string chatId, IEnumerable<ChatFile> files, bool again = false) =>
        ctx.Checks.Look(files.Select(f => (f.Path, Roots(ctx, chatId, f))).Where(f => f.Item2 is not null)
            .Select(f => (f.Path, f.Item2!)).ToList(), again);

    // A file the moment the question is asked. The answer can be out of date, so
    // the buttons and the paper are gone once the file is gone
    public static async Task<(string Path, FileFacts Facts)?> Now(ChatContext ctx, string chatId, PreviewTarget target)
    {
        // Null when the chat has no transcript or the target matches none of its files.
        if (ctx.Model.Transcript(chatId) is not { } transcript ||
            FileRules.Resolve(target, transcript.Files) is not { } found) return null;
        if (Roots(ctx, chatId, found.File) is not { } roots) return null;

        // A fresh check, unlike Facts, because the answer decides whether an action runs.
        var facts = await ctx.Checks.Now(found.File.Path, roots);
        return facts.There ? (found.File.Path, facts) : null;
    }

    public static async Task Open(ChatContext ctx, string chatId, PreviewTarget target)
    {
        // Nothing happens when the file is gone now or FileRules.Opens rejects the path. A file
        // whose facts do not fit gets the mismatch alert instead of being opened.
        if (await Now(ctx, chatId, target) is not { } file || !FileRules.Opens(file.Path)) return;

        // Shell.Open runs on the thread pool, and a false result becomes the Open_Failed alert.
        if (!file.Facts.Fits) ctx.Model.Alert = Mismatch(file.Path);
        else if (!await Task.Run(() => ctx.Files.Shell.Open(file.Path))) ctx.Model.Alert = FileTexts.Open_Failed;
    }

    public static async Task ShowInFolder(ChatContext ctx, string chatId, PreviewTarget target)
    {
        // A gone file is skipped without an alert.
        if (await Now(ctx, chatId, target) is { } file)
            await Task.Run(() => ctx.Files.Shell.ShowInFolder(file.Path));
    }

    public static string OpenText(ChatContext ctx, string path) =>
        FileRules.OpenText(path, ctx.Files.Shell.AppName(path));

    /// <summary>
    /// The alert names the path's extension.
    /// </summary>
    public static string Mismatch(string path) => string.Format(FileTexts.Open_Mismatch, FileRules.Extension(path));
}

// A file about to be sent away
public sealed class AttachmentChipViewModel
{
    /// <summary>
    /// The owner supplies the remove command. The symbol is always drawn as a non-image.
    /// </summary>
    public AttachmentChipViewModel(string path, ICommand remove)
    {
        Path = path;
        Name = ChatRules.FileName(path);
        Symbol = FileRules.Symbol(path, false);
        RemoveCommand = remove;
    }

    public string Path { get; }
    public string Name { get; }
    public string Symbol { get; }
    public ICommand RemoveCommand { get; }

    public string RemoveText => FileTexts.Attach_Remove;
    public string RemoveName => string.Format(FileTexts.Attach_RemoveNamed, Name);
}

// A file sent along with a message
public sealed class SentAttachmentViewModel : ObservableObject, IDisposable
{
    readonly ChatContext ctx;
    readonly string chatId;
    readonly ChatFile file;
    readonly object drawing = new();

    /// <summary>
    /// The name falls back to the file name from the path when the attachment's own name is empty.
    /// The ChatFile built here carries no writes.
    /// </summary>
    public SentAttachmentViewModel(ChatContext ctx, string chatId, Attachment attachment)
    {
        this.ctx = ctx;
        this.chatId = chatId;
        Name = attachment.Name.Length > 0 ? attachment.Name : ChatRules.FileName(attachment.Path);
        IsImage = attachment.Kind == "image";
        Symbol = FileRules.Symbol(Name, IsImage);
        Help = attachment.Path;
        file = new(attachment.Path, []);
        ShowCommand = new RelayCommand(() => ctx.Model.OpenPreview(chatId,
            new PreviewTarget(attachment.Path, null)));

        // Only an attachment marked "image" whose path is an image preview kind listens for
        // checks. Every other attachment stays a chip with no thumbnail.
        if (!IsImage || FileRules.Kind(attachment.Path) != PreviewKind.Image) return;
        ctx.Checks.Changed += OnChecked;
        // Look asks for a check, then OnChecked draws at once from whatever is already known.
        ChatFileAccess.Look(ctx, chatId, [file]);
        OnChecked();
    }

    public void Dispose() => ctx.Checks.Changed -= OnChecked;

    void OnChecked()
    {
        // The lock keeps the compare and the set of ThumbnailPath together when several callers
        // run at once.
        lock (drawing)
        {
            // A larger file, or one not known to be there, gets no thumbnail and shows as a chip.
            string? image = ChatFileAccess.Facts(ctx, chatId, file) is { There: true, Size: <= FileRules.MaxMediaBytes } ? file.Path : null;
            // Unchanged: no notification.
            if (image == ThumbnailPath) return;
            ThumbnailPath = image;
        }

        // An empty name signals every property, so HasThumbnail and IsChip follow ThumbnailPath.
        OnPropertyChanged(string.Empty);
    }

    public string Name { get; }
    public bool IsImage { get; }
    public string Symbol { get; }
    public string Help { get; }
    // The box only when the file is really there, so the letter shows while there is nothing to draw
    public string? ThumbnailPath { get; private set; }
    public bool HasThumbnail => ThumbnailPath is not null;
    public bool IsChip => ThumbnailPath is null;
    public ICommand ShowCommand { get; }
    public string AccessibleName => string.Format(FileTexts.Attach_ShowNamed, Name);
}

// A file a chat wrote, as a card
public sealed class FileCardViewModel
{
    public FileCardViewModel(ChatContext ctx, string chatId, ToolCall call, IReadOnlyList<ChatFile> files, string? shownWrite)
    {
        // The card's file is the chat file whose Writes include this call id. Without one, the
        // call's own path is used and the facts are Gone.
        ChatFile? file = files.FirstOrDefault(f => f.Writes.Contains(call.Id));
        string path = file?.Path ?? call.Path;
        PreviewTarget target = new(path, call.Id);
        FileFacts facts = file is null ? FileFacts.Gone : ChatFileAccess.Facts(ctx, chatId, file);

        Gone = facts is { There: false };
        Name = ChatRules.FileName(path);
        Line = Gone ? FileTexts.Card_Gone : FileRules.Line(path, call.Id, file, chatId, ctx.Files.DataDir);
        Symbol = FileRules.Symbol(path, false);
        Shown = shownWrite == call.Id;
        // A gone card shows no path as help.
        Help = Gone ? "" : path;

        // Open needs a path FileRules.Opens accepts and facts that fit. An openable path whose
        // facts do not fit gets the mismatch note instead, and OpenText names an app only when the
        // card can open.
        bool opens = !Gone && FileRules.Opens(path);
        CanOpen = opens && facts is { Fits: true };
        Note = opens && facts is { Fits: false } ? ChatFileAccess.Mismatch(path) : null;
        OpenText = CanOpen ? ChatFileAccess.OpenText(ctx, path) : FileTexts.Open;
        // Paths FileRules.IsDraft flags get no folder button.
        CanShowInFolder = !Gone && !FileRules.IsDraft(path, chatId, ctx.Files.DataDir);

        // The can-execute checks read values fixed at construction. A changed card is replaced
        // rather than updated.
        ShowCommand = new RelayCommand(() => ctx.Model.OpenPreview(chatId, target), () => !Gone);
        OpenCommand = new AsyncRelayCommand(() => ChatFileAccess.Open(ctx, chatId, target), () => CanOpen);
        ShowInFolderCommand = new AsyncRelayCommand(() => ChatFileAccess.ShowInFolder(ctx, chatId, target), () => CanShowInFolder);

        // Everything the card shows, as a value tuple. Tuples compare element by element, so
        // FilesRowViewModel keeps the old cards when every Drawn matches.
        Drawn = (path, call.Id, Line, Gone, Shown, CanOpen, OpenText, (CanShowInFolder, Note));
    }

    internal object Drawn { get; }

    public string Name { get; }
    public string Line { get; }
    public string Symbol { get; }
    public bool Gone { get; }
    public bool There => !Gone;
    public bool Shown { get; }
    public string Help { get; }

    public bool CanOpen { get; }
    public string OpenText { get; }
    public string? Note { get; }
    public bool HasNote => Note is not null;
    public bool CanShowInFolder { get; }
    public string ShowInFolderText => FileTexts.ShowInFolder;

    public ICommand ShowCommand { get; }
    public IAsyncRelayCommand OpenCommand { get; }
    public IAsyncRelayCommand ShowInFolderCommand { get; }

    public string AccessibleName => Note is null ? $"{Name}, {Line}" : $"{Name}, {Line}. {Note}";
    public string Hint => Gone ? "" : FileTexts.Card_Hint;
}

public sealed class FilesRowViewModel : ChatRowViewModel
{
    /// <summary>
    /// At most this many cards. The rest are reached through MoreCommand.
    /// </summary>
    const int CardsShown = 3;

    readonly ChatContext ctx;
    readonly string chatId;
    readonly ChatTranscript transcript;
    readonly IReadOnlyList<MessageItem> items;
    readonly PropertyChangedEventHandler onTranscript;
    readonly Action onChecked;
    readonly object drawing = new();

    public IReadOnlyList<FileCardViewModel> Cards { get; private set; } = [];
    public ICommand MoreCommand { get; private set; } = new RelayCommand(() => { });
    public IReadOnlyList<string> MessageIds { get; }

    public FilesRowViewModel(ChatContext ctx, string chatId, TranscriptRow.Files row,
        IReadOnlyList<MessageItem> items, ChatTranscript transcript) : base(row.Id)
    {
        this.ctx = ctx;
        this.chatId = chatId;
        this.transcript = transcript;
        this.items = items;
        MessageIds = row.MessageIds;

        // A change to an item's ToolCalls means a new write, so it gets a fresh check and a
        // redraw.
        foreach (MessageItem item in items) Follow(item, p =>
        {
            if (p == "ToolCalls") Refresh();
        });

        // The paper and the buttons on the cards under it move with the chat's preview
        onTranscript = (_, e) =>
        {
            if (e.PropertyName is "Preview" or "PreviewOpen") Draw();
        };
        // The handlers are kept in fields so Dispose removes the same instances that were added.
        onChecked = Draw;
        transcript.PropertyChanged += onTranscript;
        ctx.Checks.Changed += onChecked;

        Rebuild();
    }

    public override void Dispose()
    {
        Unfollow();
        transcript.PropertyChanged -= onTranscript;
        ctx.Checks.Changed -= onChecked;
    }

    // The finished writes under the row
    IReadOnlyList<ToolCall> Calls() => FileRules.LastWrites(items.SelectMany(i => i.ToolCalls)
        .Where(c => FileRules.IsDone(c, "write_file")).ToList());

    /// <summary>
    /// Only the first CardsShown writes whose chat file is known get checked. OfType drops writes
    /// with no file.
    /// </summary>
    void Look(bool again)
    {
        IReadOnlyList<ChatFile> files = transcript.Files;
        ChatFileAccess.Look(ctx, chatId,
            Calls().Take(CardsShown).Select(c => files.FirstOrDefault(f => f.Writes.Contains(c.Id)))
                .OfType<ChatFile>(), again);
    }

    // A new write under the row: fresh sizes and a page count, then the cards
    public void Refresh()
    {
        Look(again: true);
        Draw();
    }

    /// <summary>
    /// The same as Refresh, except cached facts are accepted.
    /// </summary>
    public void Rebuild()
    {
        Look(again: false);
        Draw();
    }

    public string? MoreText { get; private set; }
    public bool HasMore => MoreText is not null;

    void Draw()
    {
        // Built under the lock, announced outside it
        string? more;
        lock (drawing)
        {
            IReadOnlyList<ToolCall> calls = Calls();
            IReadOnlyList<ChatFile> files = transcript.Files;
            // The write id of the open preview's target, if it resolves. The card for that call is
            // marked Shown.
            string? shown = transcript is { PreviewOpen: true, Preview: { } target } &&
                            FileRules.Resolve(target, files) is { } found ? found.Write : null;

            var list = calls.Take(CardsShown).Select(c => new FileCardViewModel(ctx, chatId, c, files, shown)).ToList();
            more = null;
            // With 5 writes, 3 cards show, the text is Card_More with 2, and More opens calls[3].
            // With 4 writes, Card_OneMore is used. With 3 or fewer, MoreText is null and HasMore
            // is false.
            if (calls.Count > CardsShown)
            {
                // The rest open in the preview, starting at the first one left out
                ToolCall rest = calls[CardsShown];
                more = calls.Count == CardsShown + 1 ? FileTexts.Card_OneMore : string.Format(FileTexts.Card_More, calls.Count - CardsShown);
                MoreCommand = new RelayCommand(() => ctx.Model.OpenPreview(chatId, new PreviewTarget(rest.Path, rest.Id)));
            }

            // Same text and equal Drawn values for every card: the old cards stay and no change is
            // raised.
            if (more == MoreText && list.Select(c => c.Drawn).SequenceEqual(Cards.Select(c => c.Drawn))) return;

            Cards = list;
            MoreText = more;
        }

        // Raised outside the lock so handlers never run while it is held.
        OnPropertyChanged(string.Empty);
    }
}

/// <summary>
/// Record equality compares the byte array by reference, so two pictures are equal only when they
/// share the same array.
/// </summary>
public sealed record PdfPagePicture(byte[] Png);
