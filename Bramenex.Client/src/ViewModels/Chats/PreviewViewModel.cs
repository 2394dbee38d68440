using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Bramenex.Client.Chats;
using Bramenex.Client.Platform;

namespace Bramenex.Client.ViewModels.Chats;

// Die geöffnete Datei im Chatbereich: Markdown wird gerendert, Bilder gezeichnet,
// PDF ins Bild gerastert, der Rest als Text.
public sealed partial class PreviewViewModel : ObservableObject, IDisposable
{
    private readonly ChatContext ctx;
    private readonly string chatId;
    private readonly ChatTranscript transcript;
    private readonly PropertyChangedEventHandler onTranscript;
    private readonly Action onChanged;
    private int loadId;
    private bool pageFailed;
    // Pfad, Größe und Datum zum Zeitpunkt des letzten Anzeigens — so lädt derselbe
    // Pfad neu, wenn das Schreibwerkzeug zwischendurch die Datei geändert hat.
    private (string Path, long Size, DateTime Modified)? loaded;
    private CancellationTokenSource? pdfLoad;

    public const int MaxPdfPages = 20;
    public const int PdfWidth = 1100;

    internal static TimeSpan PdfTimeout { get; set; } = TimeSpan.FromSeconds(30);

    public string Name { get; private set; } = "";
    public string Symbol { get; private set; } = "text";
    // Die Auswahl: die Dateien dieses Chats.
    public IReadOnlyList<FileChoice> Files { get; private set; } = Array.Empty<FileChoice>();
    public string Line { get; private set; } = "";
    public string OpenText { get; private set; } = FileTexts.Open;
    public IReadOnlyList<MdBlock> Blocks { get; private set; } = Array.Empty<MdBlock>();
    public IReadOnlyList<PdfPagePicture> PdfPages { get; private set; } = Array.Empty<PdfPagePicture>();
    // Der letzte Ladevorgang — für Tests, die den fertigen Stand abwarten (loadId).
    public Task Loading { get; private set; } = Task.CompletedTask;

    public PreviewViewModel(ChatContext ctx, string chatId)
    {
        this.ctx = ctx;
        this.chatId = chatId;
        transcript = ctx.Model.Open(chatId);
        onTranscript = (_, e) =>
        {
            switch (e.PropertyName)
            {
                case nameof(ChatTranscript.PreviewOpen):
                    OnPropertyChanged(nameof(IsOpen)); OnPropertyChanged(nameof(ToggleText));
                    // Reload only on opening, not on closing.
                    if (IsOpen) Reload(); break;
                case nameof(ChatTranscript.Preview):
                    // A new path gets its own page attempt again.
                    pageFailed = false; // neuer Pfad
                    Reload(); break;
                // Derselbe Pfad, anderer Stand: das Schreibwerkzeug hat die Datei geändert.
                case nameof(ChatTranscript.PreviewStamp):
                    pageFailed = false;
                    Reload(true); break;
                case nameof(ChatTranscript.SavedIn):
                    OnPropertyChanged(nameof(SavedText)); OnPropertyChanged(nameof(HasSaved)); break;
            }
        };
        // Transcript changes are ignored while the panel is closed.
        onChanged = () => { if (IsOpen) Reload(); };
        transcript.PropertyChanged += onTranscript; transcript.Changed += onChanged;
        Reload();
    }

    // Ein Schließen muss auch einen Ladevorgang abbrechen, der schon läuft: der erhöhte
    // Zähler lässt ihn im Abgleich enden.
    public void Dispose()
    {
        transcript.PropertyChanged -= onTranscript; transcript.Changed -= onChanged;
        // Raising the counter makes any load still awaiting fail its id check and end without
        // writing state.
        loadId++; // ein laufender Ladevorgang endet jetzt im Abgleich
        pdfLoad?.Cancel();
    }

    public bool IsOpen => transcript.PreviewOpen;
    public string ToggleText => IsOpen ? FileTexts.Preview_Close : FileTexts.Preview_Show;
    public string PanelName => FileTexts.Preview;
    public string CloseText => FileTexts.Preview_Close;
    public string EmptyText => FileTexts.Preview_Empty;
    public string GoneText => FileTexts.Preview_Gone;
    public string NoneText => FileTexts.Preview_None;
    public string PageNote => FileTexts.Preview_Page;
    public string FilesText => FileTexts.Preview_Files;
    public string SaveAsText => FileTexts.Preview_SaveAs;
    public string ShowInFolderText => FileTexts.ShowInFolder;
    public string NewestText => FileTexts.Preview_Newest;
    public bool HasTarget { get; private set; }
    public bool There { get; private set; }
    public bool IsDraft { get; private set; }
    public bool CanOpen { get; private set; }
    // Begründung, warum sie doch nicht aufgeht.
    public string? OpenNote { get; private set; }
    public bool HasOpenNote => OpenNote is not null;
    public bool CanShowInFolder => There && !IsDraft;
    public string? SavedText => transcript.SavedIn is { } dir ? string.Format(FileTexts.Preview_Saved, dir) : null;
    public bool HasSaved => transcript.SavedIn is not null;

    public PreviewContent Content { get; private set; }
    public bool IsEmpty => Content == PreviewContent.Empty;
    public bool IsGone => Content == PreviewContent.Gone;
    public bool IsLoading => Content == PreviewContent.Loading;
    public bool IsText => Content == PreviewContent.Text;
    public bool IsImage => Content == PreviewContent.Image;
    public bool IsPdf => Content == PreviewContent.Pdf;
    public bool IsPage => Content == PreviewContent.Page;
    public bool IsNone => Content == PreviewContent.None;
    public string? PlainText { get; private set; }
    public bool IsPlainText => PlainText is not null;
    public bool IsMarkdown => IsText && PlainText is null;
    public string? OlderNote { get; private set; }
    public bool IsOlder => OlderNote is not null;
    public string? CutNote { get; private set; }
    public bool IsCut => CutNote is not null;
    public string? ImagePath { get; private set; }
    public long ImageStamp { get; private set; }
    public string? PdfNote { get; private set; }
    public bool HasPdfNote => PdfNote is not null;
    public string? PageHtml { get; private set; }
    public ILockedPages? LockedPages => ctx.Files.Pages;

    [RelayCommand]
    private void Close() => ctx.Model.ClosePreview(chatId);

    [RelayCommand]
    private void Toggle() => ctx.Model.TogglePreview(chatId);

    [RelayCommand]
    private void Newest()
    {
        // A null version means the latest write of that file.
        if (Shown() is var (file, _)) transcript.Show(new PreviewTarget(file.Path, null));
    }

    [RelayCommand]
    private async Task Open()
    {
        if (transcript.Preview is { } target) await ChatFileAccess.Open(ctx, chatId, target);
    }

    [RelayCommand]
    private async Task ShowInFolder()
    {
        if (transcript.Preview is { } target && !IsDraft) await ChatFileAccess.ShowInFolder(ctx, chatId, target);
    }

    /// <summary>
    /// Saves a copy of the shown file where the person picks, starting in the folder of the last
    /// copy; the folder is then named under the file. A failed copy is said as the chat's alert.
    /// </summary>
    [RelayCommand]
    private async Task SaveAs()
    {
        if (!There || Shown() is not var (file, _)) return;
        if (await ctx.Files.Picker.SaveCopyAsync(FileTexts.Preview_SaveAs, Name, transcript.SavedIn) is not { } copy) return;
        try
        {
            await Task.Run(() => File.Copy(file.Path, copy, overwrite: true));
            transcript.SavedIn = Path.GetDirectoryName(copy);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            ctx.Model.Alert = string.Format(FileTexts.Preview_SaveFailed, Name);
        }
    }

    // Einmal als Seite, dann ohne — nie im Kreis.
    public void PageFailed()
    {
        // The flag is only cleared when the path or its stamp changes. A second failure for the
        // same file is therefore ignored.
        if (pageFailed) return;
        pageFailed = true;
        // The path is unchanged, so the reload is forced. Otherwise the loaded-state check would
        // skip it.
        Reload(true);
    }

    // Die Datei und Fassung, die das Vorschaufenster zeigt — ohne Ziel keine.
    private (ChatFile File, string? Fassung)? Shown()
    {
        if (transcript.Preview is not { } target) return null;
        return FileRules.Resolve(target, transcript.Files);
    }

    // again: derselbe Pfad, aber der Stand hat gewechselt — dann von vorn laden.
    public void Reload(bool again = false)
    {
        // Each call takes a new id. Async loads compare it after every await and drop their result
        // once it is out of date.
        int id = ++loadId;
        var target = transcript.Preview;
        var shown = Shown();
        string path = shown?.File.Path ?? target?.Path ?? "";
        // Wo die Bytes liegen; ohne angezeigte Datei gibt es keine.
        IReadOnlyList<string>? roots = shown is not null ? ChatFileAccess.Roots(ctx, chatId, shown.Value.File) : null;
        Header(path, shown, roots is null ? FileFacts.Gone : ctx.Checks.Known(path, roots));
        Loading = Task.CompletedTask;
        if (target is null) Show(PreviewContent.Empty);
        else if (shown is ({ } file, { } write) && file.Writes[^1] != write)
        {
            // Eine ältere Fassung: der Text kommt aus dem Werkzeugaufruf, der sie geschrieben hat.
            Clear();
            OlderNote = string.Format(FileTexts.Preview_Older, file.Fassung(write) ?? "");
            // Text comes from the tool call whose id matches the version. If none is found, an
            // empty text is shown.
            ShowText(path, transcript.Messages.SelectMany(m => m.ToolCalls).FirstOrDefault(c => c.Id == write)?.Content ?? "");
        }
        else if (roots is null) Show(PreviewContent.Gone);
        else if (!IsOpen) Show(PreviewContent.Loading);
        else
        {
            // While the same path is reloaded the old content stays on screen during the check.
            // Only a new path or a forced reload blanks it to Loading first.
            if (again || loaded is not { } angezeigt || !FileRules.Same(angezeigt.Path, path))
                Show(PreviewContent.Loading); // neuer Pfad — von vorn
            Loading = Load(id, path, shown, roots);
        }
        // An empty name raises change notices for every property at once.
        OnPropertyChanged(string.Empty); // alle Eigenschaften neu
    }

    private void Header(string path, (ChatFile File, string? Fassung)? shown, FileFacts facts)
    {
        HasTarget = transcript.Preview is not null;
        Name = ChatRules.FileName(path);
        Symbol = FileRules.Symbol(path, false);
        Files = transcript.Files.Select(f => new FileChoice(f.Name, shown is not null && FileRules.Same(f.Path, shown.Value.File.Path),
            new RelayCommand(() => transcript.Show(new PreviewTarget(f.Path, null))))).ToList();
        // Unknown facts (null) count as present. Only a definite answer of missing hides the file.
        There = shown is not null && (facts is null || facts.There);
        IsDraft = There && FileRules.IsDraft(path, chatId, ctx.Files.DataDir);
        Line = There ? FileRules.Line(path, shown?.Fassung, shown?.File, chatId, ctx.Files.DataDir)
            + (IsDraft ? " · " + FileTexts.Preview_Kept : "") : "";
        bool opens = There && FileRules.Opens(path);
        // Opening needs known facts that fit. With unknown facts there is neither an open action
        // nor a note.
        CanOpen = opens && facts is { Fits: true };
        OpenNote = opens && facts is not null && !facts.Fits ? ChatFileAccess.Mismatch(path) : null;
        OpenText = CanOpen ? ChatFileAccess.OpenText(ctx, path) : FileTexts.Open;
    }

    private void Clear()
    {
        pdfLoad?.Cancel(); // ein angefangenes Rastern lohnt nach dem Fassungswechsel nicht
        loaded = null;
        Blocks = Array.Empty<MdBlock>(); PlainText = null; OlderNote = null; CutNote = null;
        ImagePath = null; PdfPages = Array.Empty<PdfPagePicture>(); PdfNote = null; PageHtml = null;
    }

    private void Show(PreviewContent content) { Clear(); Content = content; }

    // Größe und Datum ein einziges Mal.
    // roots: die Stellen, an denen die Bytes gefunden werden.
    private async Task Load(int id, string path, (ChatFile File, string? Fassung)? shown, IReadOnlyList<string> roots)
    {
        var facts = await ctx.Checks.Now(path, roots);
        // A newer Reload or Dispose has moved loadId on. This result belongs to a file no longer
        // shown, so it must not touch any state.
        if (id != loadId) return;
        Header(path, shown, facts);
        var now = (path, facts.Size, facts.Written);
        if (!facts.There) Show(PreviewContent.Gone);
        else if (loaded is not ({ } angezeigt, { } groesse, { } geaendert)
            || angezeigt != now.path || groesse != now.Size || geaendert != now.Written)
        {
            // Neuer Pfad oder anderer Stand: neu laden.
            Show(PreviewContent.Loading);
            switch (FileRules.Kind(path))
            {
                // Larger text or page files fall through to None.
                case PreviewKind.Text when facts.Size <= FileRules.MaxTextBytes: await LoadText(id, path, false); break;
                // After a page has failed once this case no longer matches, and the same file
                // falls to None instead of retrying as a page.
                case PreviewKind.Page when facts.Size <= FileRules.MaxTextBytes && ctx.Files.Pages is not null && !pageFailed: await LoadText(id, path, true); break;
                // The limit for images and PDFs.
                case PreviewKind.Image when facts.Size <= FileRules.MaxMediaBytes:
                    ImagePath = path;
                    // Der Stempel lässt dieselbe Datei nach einer Änderung neu zeichnen.
                    ImageStamp = facts.Written.Ticks ^ facts.Size;
                    Content = PreviewContent.Image; break;
                case PreviewKind.Pdf when facts.Size <= FileRules.MaxMediaBytes && ctx.Files.Pdf != null: await LoadPdf(id, path, ctx.Files.Pdf); break;
                default: Content = PreviewContent.None; break;
            }
            // Every await can let a newer Reload or Dispose raise loadId. Recording the loaded
            // state for a stale load would stop the current file from loading later.
            if (id != loadId) return; // der Stand gilt nur für die angezeigte Datei
            loaded = now;
        }
        OnPropertyChanged(string.Empty);
    }

    private async Task LoadText(int id, string path, bool page)
    {
        string? text = null;
        try
        {
            var bytes = await Task.Run(() => File.ReadAllBytes(path));
            // The file may have grown since its size was checked, so the 1 MiB limit is checked
            // again on the bytes actually read.
            if (bytes.Length <= FileRules.MaxTextBytes) text = FileText.Decode(bytes); // eine zwischendurch gewachsene Datei ist zu groß
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
        if (id != loadId) return;
        if (text is null) Content = PreviewContent.None;
        else if (page)
        {
            PageHtml = FileRules.LockedPage(text, FileRules.Extension(path) == "svg");
            Content = PreviewContent.Page;
        }
        else ShowText(path, text);
    }

    private void ShowText(string path, string text)
    {
        // Text is cut at 200,000 chars. A trailing high surrogate is dropped so the cut never
        // splits a surrogate pair.
        if (text.Length > FileRules.MaxShownChars) { text = text[..FileRules.MaxShownChars]; if (char.IsHighSurrogate(text[^1])) text = text[..^1]; CutNote = FileTexts.Preview_Cut; }
        if (FileRules.ReadsAsMarkdown(path)) Blocks = Markdown.Blocks(text, false);
        else PlainText = text;
        Content = PreviewContent.Text;
    }

    // Rastert die ersten Seiten mit Zeitlimit (PdfTimeout); ohne Seiten gibt es keine Vorschau.
    private async Task LoadPdf(int id, string path, IPdfPages pdf)
    {
        PdfPictures? pictures = null;
        // The source cancels itself after PdfTimeout (30 seconds by default). Clear also cancels
        // it when the shown file changes.
        var cancel = pdfLoad = new(PdfTimeout);
        try { pictures = await pdf.RenderAsync(path, MaxPdfPages, PdfWidth, cancel.Token); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or OperationCanceledException) { }
        finally
        {
            // Only clear the field if no newer PDF load has replaced it meanwhile.
            if (ReferenceEquals(pdfLoad, cancel)) pdfLoad = null;
            cancel.Dispose();
        }
        if (id != loadId) return;
        // Die Seiten sind Bytes im Speicher.
        if (pictures is { Pages.Count: > 0 })
        {
            PdfPages = pictures.Pages!.Select(p => new PdfPagePicture(p)).ToList();
            // The note appears only when the document has more pages than were rendered, e.g. 35
            // pages with 20 shown.
            PdfNote = pictures.PageCount > pictures.Pages.Count ? string.Format(FileTexts.Preview_Pages, pictures.Pages.Count, pictures.PageCount) : null;
            Content = PreviewContent.Pdf;
        }
        else Content = PreviewContent.None;
    }
}
