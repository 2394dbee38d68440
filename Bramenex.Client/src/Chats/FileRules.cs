/*
 * Tracks which files a chat has touched and decides what the client may do with them. ChatFiles
 * replays messages in order into a newest-first list, Resolve and LastWrites pick writes out of
 * it, and IsPlain, Inside, Reachable and Roots gate which of those paths may be opened. Every path
 * test follows the platform's case rule unless a caller passes windows. Extension feeds the kind,
 * icon, label and byte-signature checks, and RefusedText turns core refusals into user text.
 * PastedImages keeps pasted pictures in one folder and records sends in an index, which Sweep
 * reads at start to delete the unsent ones.
 */
using Bramenex.Client.Api;
using Bramenex.Client.Wire;

namespace Bramenex.Client.Chats;

public static class FileRules
{
    /// <summary>
    /// RefusedText checks the path count against this before it looks at any single file.
    /// </summary>
    public const int MaxAttachments = 10;

    /// <summary>
    /// 1,048,576 bytes.
    /// </summary>
    public const long MaxTextBytes = 1024 * 1024;
    /// <summary>
    /// 52,428,800 bytes.
    /// </summary>
    public const long MaxMediaBytes = 50 * 1024 * 1024;

    public const int MaxShownChars = 200_000;

    /// <summary>
    /// Counts pixels, not bytes: a 10,000 by 5,000 picture is exactly at the limit.
    /// </summary>
    public const long MaxPicturePixels = 50_000_000;

    // Case sensitive on Linux and macOS, so a round trip can change a letter.
    public static bool Same(string a, string b,
        bool? windows = null) =>
        string.Equals(a, b,
            (windows ?? OperatingSystem.IsWindows()) ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);

    /// <summary>
    /// The comparer form of Same's rule, for sets and Contains, so that lookups agree with Same on
    /// one platform.
    /// </summary>
    public static StringComparer PathComparer(bool? windows = null) =>
        (windows ?? OperatingSystem.IsWindows()) ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;

    /// <summary>
    /// Connector calls never count, and the name must match exactly, case included.
    /// </summary>
    public static bool IsDone(ToolCall call, string name) => !call.IsConnector
                                                             && call.Status == ToolCallStatus.Done
                                                             && call.Name == name;

    public static IReadOnlyList<ChatFile> ChatFiles(
        IEnumerable<(MessageRole Role, IReadOnlyList<Attachment> Attachments, IReadOnlyList<ToolCall> Calls)>
            messages, bool? windows = null)
    {
        // Resolved once so every Same call in the replay uses the same rule.
        var win = windows ?? OperatingSystem.IsWindows();
        var comparison = win ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        // Kept oldest touch first while replaying, then reversed once at the end.
        var files = new List<(string Path, List<string> Writes)>();
        (string Path, List<string> Writes) Shift(string path)
        {
            // Shift takes a file out of the list and hands back its write history under the newest
            // spelling of the path, so re-adding it moves it to the end. For example, after
            // attaching a.txt, writing a.txt as w1 and attaching b.txt, the list is [a.txt (w1),
            // b.txt], which becomes [b.txt, a.txt] after the reversal.
            var at = files.FindIndex(f => Same(f.Path, path, win));
            if (at < 0)
            {
                return (path, []);
            }

            var old = files[at];
            files.RemoveAt(at);
            return (path, old.Writes);
        }

        foreach (var (role, attachments, calls) in messages)
        {
            // Only user messages contribute attachments. Calls are read from every role.
            if (role == MessageRole.User)
            {
                foreach (var attachment in attachments.Where(a => a.Path.Length > 0))
                {
                    files.Add(Shift(attachment.Path));
                }
            }

            foreach (var call in calls.Where(c => c.Path.Length > 0))
            {
                if (IsDone(call, "write_file"))
                {
                    var file = Shift(call.Path);
                    file.Writes.Add(call.Id);
                    files.Add(file);
                }
                // Keep the face pointing at the file that is actually on disk.
                else if (IsDone(call, "move_file") && call.To.Length > 0)
                {
                    // Renames the moved path itself and everything under it when it was a folder.
                    // For example, moving /x/d to /y turns /x/d/f.md into /y/f.md. The separator
                    // test keeps /x/dd from matching /x/d, and the write history stays with the
                    // file.
                    for (var i = 0; i < files.Count; i++)
                    {
                        var old = files[i].Path;
                        if (Same(old, call.Path, win)
                            || (old.StartsWith(call.Path, comparison)
                                && old.Length > call.Path.Length
                                && IsSeparator(old[call.Path.Length])))
                        {
                            files[i] = (call.To + old[call.Path.Length..], files[i].Writes);
                        }
                    }
                }
                else if (IsDone(call, "delete_file"))
                {
                    // Nothing left to show; what happened to it is in the chat.
                    files.RemoveAll(f => Same(f.Path, call.Path, win));
                }
            }
        }

        // Newest touch first, so Resolve's FirstOrDefault prefers the most recently touched file.
        files.Reverse();
        return files.Select(f => new ChatFile(f.Path, f.Writes)).ToList();
    }

    // A write is found by its call id first, then the file by its path.
    public static (ChatFile File, string? Write)? Resolve(PreviewTarget target,
        IReadOnlyList<ChatFile> files, bool? windows = null)
    {
        var id = target.CallId;
        if (id != null)
        {
            // A write id belongs to at most one entry, because Shift moves the whole history along
            // when a path reappears.
            var byId = files.FirstOrDefault(f => f.Writes.Contains(id));
            if (byId != null)
            {
                return (byId, id);
            }
        }

        var named = files.FirstOrDefault(f => Same(f.Path, target.Path, windows));
        // Without a write id, the file's last write is the newest one, because ChatFiles appends
        // ids in replay order. Neither match gives null.
        return named is null ? null : (named, named.Writes.Count > 0 ? named.Writes[^1] : null);
    }

    // The bubble marks the newest write of a file it names twice.
    public static IReadOnlyList<ToolCall> LastWrites(IReadOnlyList<ToolCall> calls,
        bool? windows = null) =>
        calls.Where((c, i) =>
            !calls.Skip(i + 1).Any(later => Same(later.Path, c.Path, windows))).ToList();

    private static bool IsSeparator(char c) => c is '/' or '\\';

    // Same separator for both sides.
    private static string Comparable(string path, bool windows)
    {
        // Both C:/Data/ and c:\data become C:\DATA, so a plain ordinal prefix test in Inside
        // matches either spelling.
        var p = windows ? path.Replace('/', '\\') : path;
        p = p.TrimEnd(windows ? '\\' : '/');
        return windows ? p.ToUpperInvariant() : p;
    }

    public static bool Inside(string path, string folder, bool? windows = null)
    {
        var win = windows ?? OperatingSystem.IsWindows();
        // Both sides must pass IsPlain first, because a .. segment would make the prefix test
        // meaningless.
        if (folder.Length == 0 || !IsPlain(path, win) || !IsPlain(folder, win))
        {
            return false;
        }

        // The added separator means a folder is not inside itself, and /a/bc is not inside /a/b.
        var prefix = Comparable(folder, win) + (win ? '\\' : '/');
        return Comparable(path, win).StartsWith(prefix, StringComparison.Ordinal);
    }

    // No `..` segment, no control characters that would forge console
    // output, no Windows namespace prefix.
    public static bool IsPlain(string path, bool? windows = null)
    {
        var win = windows ?? OperatingSystem.IsWindows();
        // Empty paths fail here, so every caller gets false for them.
        if (path.Length == 0 || path.Any(char.IsControl))
        {
            return false;
        }

        string[] segments;
        if (win)
        {
            var normal = path.Replace('/', '\\');
            // Both device and verbatim prefixes are refused before the drive and share forms are
            // checked.
            if (normal.StartsWith(@"\\?\", StringComparison.Ordinal)
                || normal.StartsWith(@"\\.\", StringComparison.Ordinal))
            {
                return false;
            }

            string rest;
            // Only a drive-absolute path such as C:\x or a share path such as \\server\x gets
            // through. Relative, drive-relative (C:x) and root-relative (\x) paths are all
            // refused.
            if (normal.Length >= 3 && char.IsAsciiLetter(normal[0]) && normal[1] == ':' && normal[2] == '\\')
            {
                rest = normal[3..];
            }
            else if (normal.StartsWith(@"\\", StringComparison.Ordinal) && normal.Length > 2 && normal[2] != '\\')
            {
                rest = normal[2..];
            }
            else
            {
                return false;
            }

            // Drive and stream: the colon in `\\server\share\name:stream`
            // sits past the check above.
            if (rest.Contains(':')
                || rest.Split('\\').Any(static part =>
                    part == "." || part == ".." || part.EndsWith('.') || part.EndsWith(' ')))
            {
                return false;
            }
        }
        else if (path[0] != '/')
        {
            return false;
        }

        // Runs on both platforms: /tmp/./x and C:\a\..\b are both refused.
        return !(win
            ? path.Replace('/', '\\').Split('\\')
            : path.Split('/')).Any(static part => part == "." || part == "..");
    }

    /// <summary>
    /// Drafts live under dataDir/files/chatId.
    /// </summary>
    public static string OwnFolder(string chatId, string dataDir) =>
        Path.Combine(dataDir, "files", chatId);

    /// <summary>
    /// An empty chat id or data folder would make OwnFolder a broader folder, so both are required.
    /// </summary>
    public static bool IsDraft(string path, string chatId, string dataDir, bool? windows = null) =>
        chatId.Length > 0 && dataDir.Length > 0 && Inside(path, OwnFolder(chatId, dataDir), windows);

    // A file the user attached opens wherever it is; one this chat wrote
    // only inside the chat's own folder or its own draft folder.
    public static bool Reachable(ChatFile file, Chat? chat, string dataDir, bool? windows = null) =>
        IsPlain(file.Path, windows)
        && (file.Writes.Count == 0
            || (chat != null
                && (Inside(file.Path, chat.Folder, windows)
                    || IsDraft(file.Path, chat.Id, dataDir, windows))));

    // The folders an open may reach into for a file this chat has written.
    // Only the chat's own folder and its own draft folder: the kernel writes
    // nowhere else, and a folder given to one chat must not open inside
    // another.
    public static IReadOnlyList<string> Roots(ChatFile file, Chat? chat, string dataDir,
        bool? windows = null)
    {
        // Attached-only files get no roots at all. Reachable lets them open wherever they are.
        if (file.Writes.Count == 0 || chat == null)
        {
            return [];
        }

        var own = OwnFolder(chat.Id, dataDir);
        // An empty data folder yields "", and Inside rejects empty folders, so the list holds at
        // most the folders that actually contain the path.
        return new[] { chat.Folder, dataDir.Length > 0 ? own : "" }
            .Where(folder => Inside(file.Path, folder, windows))
            .ToList();
    }

    public static string Extension(string path)
    {
        var name = ChatRules.FileName(path);
        var dot = name.LastIndexOf('.');
        // The dot must not be the first character, so .bashrc has no extension. The result is
        // lowercased, so a.tar.GZ gives gz, and a name with no dot gives "".
        return dot > 0 ? name[(dot + 1)..].ToLowerInvariant() : "";
    }

    public static PreviewKind Kind(string path) => Extension(path) switch
    {
        "md" or "txt" or "csv" => PreviewKind.Text,
        "png" or "jpg" or "gif" or "jpeg" or "webp" => PreviewKind.Image,
        "pdf" => PreviewKind.Pdf,
        "htm" or "svg" or "html" => PreviewKind.Page,
        "docx" or "xlsx" or "pptx" => PreviewKind.Office,
        _ => PreviewKind.None
    };

    /// <summary>
    /// Page is a kind but not one that Opens accepts.
    /// </summary>
    public static bool Opens(string path) => Kind(path) is PreviewKind.Text
        or PreviewKind.Image or PreviewKind.Pdf or PreviewKind.Office;

    // Whether the first bytes of a file fit what its extension claims.
    public static bool FitsKind(string path, ReadOnlySpan<byte> head) =>
        Extension(path) switch
        {
            "docx" or "xlsx" or "pptx" => head.StartsWith("PK\x03\x04"u8),
            "pdf" => head.StartsWith("%PDF-"u8),
            "png" => head.StartsWith(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }),
            "jpg" or "jpeg" => head.StartsWith(new byte[] { 0xFF, 0xD8, 0xFF }),
            "gif" => head.StartsWith("GIF87a"u8) || head.StartsWith("GIF89a"u8),
            "webp" => head.Length >= 12 && head.StartsWith("RIFF"u8) && head[8..12].SequenceEqual("WEBP"u8),
            "txt" or "csv" or "md" =>
                FileText.Decode(head.ToArray()) is { } text
                && !text.Contains('\0')
                && text.TrimStart([' ', '\t', '\r', '\n', '\uFEFF']) is { } start
                && !new[] { "<!doctype", "<html", "<?xml", "<?mso", "ID;P" }.Any(
                    p => start.StartsWith(p,
                        p == "ID;P" ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase)),
            _ => false
        };

    /// <summary>
    /// The Office names for the three package extensions, used as the app name when none is known.
    /// </summary>
    public static string? OfficeKind(string name) => Extension(name) switch
    {
        "docx" => "Word",
        "xlsx" => "Excel",
        "pptx" => "PowerPoint",
        _ => null
    };

    /// <summary>
    /// Unlike Kind, this also labels heic as an image.
    /// </summary>
    public static string KindName(string path) => Extension(path) switch
    {
        "docx" => FileTexts.Kind_Word,
        "xlsx" => FileTexts.Kind_Excel,
        "pptx" => FileTexts.Kind_PowerPoint,
        "pdf" => FileTexts.Kind_Pdf,
        "jpeg" or "webp" or "heic" or "png" or "jpg" or "gif" => FileTexts.Kind_Image,
        "txt" or "csv" or "md" => FileTexts.Kind_Text,
        "html" or "htm" or "svg" => FileTexts.Kind_Page,
        _ => FileTexts.Kind_File,
    };

    // The official format glyphs, colored per format in the icon set.
    public static string Symbol(string name, bool image = false) => image
        ? "image"
        : Extension(name) switch
        {
            "png" or "jpg" or "gif" or "bmp" or "jpeg" or "webp" or "heic" => "image",
            "docx" => "word",
            "xlsx" => "excel",
            "pptx" => "powerpoint",
            "pdf" => "pdf",
            "htm" or "svg" or "html" => "page",
            _ => "text"
        };

    // Kind, fassung, folder. A draft says so instead of showing a folder
    // that is really the app's.
    public static string Line(string path, string? write, ChatFile? file,
        string chatId, string dataDir)
    {
        // The label names only the last folder of the path: /home/u/Notes/a.md shows Notes.
        var folder = ChatRules.FileName(ChatRules.Folder(path));
        var inFolder = IsDraft(path, chatId, dataDir) ? FileTexts.Draft : string.Format(FileTexts.InFolder, folder);
        // A null fassung, from a missing write, a missing file or Fassung itself, is dropped by
        // OfType before the parts are joined.
        var fassung = write is null ? null : file?.Fassung(write);
        return string.Join(" · ", new[] { KindName(path), fassung, inFolder }.OfType<string>());
    }

    // Drops the "Microsoft " prefix of the app name. Without an app name,
    // the Office kind of the file names it.
    public static string OpenText(string path, string? app)
    {
        // Trim removes any space left over after the prefix is cut out.
        var named = app?.Replace("Microsoft ", "", StringComparison.Ordinal).Trim();
        if (string.IsNullOrEmpty(named))
        {
            // With no app name, a .docx path falls back to the Office kind for docx. Any other
            // extension leaves null and the generic text.
            named = OfficeKind(path);
        }

        // Names longer than 40 characters also get the generic Open text.
        return named is { Length: > 0 and <= 40 }
            ? string.Format(FileTexts.OpenIn, named)
            : FileTexts.Open;
    }

    public static bool ReadsAsMarkdown(string path)
    {
        return Extension(path) is "md" or "docx" or "xlsx" or "pptx";
    }

    // Puts a content security policy without network access in front of the page.
    public static string LockedPage(string source, bool svg = false)
    {
        // SVG has no document of its own here, so it is wrapped in a doctype and body with the
        // policy in front.
        if (svg)
        {
            return $"<!doctype html>{Csp}<body style=\"margin:0\">{source}</body>";
        }

        // The policy goes after the doctype, because markup before the doctype would change how
        // the page is parsed.
        var trimmed = source.TrimStart([' ', '\t', '\r', '\n', '\uFEFF']);
        if (trimmed.StartsWith("<!doctype", StringComparison.OrdinalIgnoreCase))
        {
            var end = trimmed.IndexOf('>');
            if (end >= 0)
            {
                // The leading whitespace trimmed above is dropped from the result in this branch.
                return trimmed[..(end + 1)] + Csp + trimmed[(end + 1)..];
            }
        }

        // A meta policy governs only what comes after it, so it must precede all of the source.
        return Csp + source;
    }

    /// <summary>
    /// default-src 'none' blocks scripts, frames and network loads; styles may only be inline, and
    /// images only data URIs. DNS prefetching is switched off as well.
    /// </summary>
    private const string Csp =
        "<meta http-equiv=\"Content-Security-Policy\" content=\"default-src 'none'; style-src 'unsafe-inline'; img-src data:\">" +
        "<meta http-equiv=\"x-dns-prefetch-control\" content=\"off\">";

    // One chosen more than once, or already in front of you, is not another
    // attachment.
    public static IReadOnlyList<string> Add(IReadOnlyList<string> list, IEnumerable<string> paths)
    {
        var next = list.ToList();
        foreach (var path in paths.Where(p => p.Length > 0))
        {
            // Also catches duplicates within paths itself, because next grows as the loop runs. On
            // Windows, with /a/x.png in the list, adding /a/X.png, /b/y.txt and /b/y.txt adds only
            // /b/y.txt.
            if (!next.Contains(path, PathComparer()))
            {
                next.Add(path);
            }
        }

        // Returns the same instance when nothing was added, so callers can detect no change by
        // reference.
        return next.Count == list.Count ? list : next;
    }

    // Which file the text talks about: the longest attachment the message
    // quotes. A short name can be the front end of a longer one, and `Add`
    // keeps both.
    public static string? RefusedText(Exception error, IReadOnlyList<string> paths)
    {
        // Other errors, and refusals with no attachments, get no special text.
        if (error is not CoreException { Code: "invalid" or "file_unsupported" or "file_too_large"
            or "file_no_text" } core || paths.Count == 0)
        {
            return null;
        }

        // Checked before any path is matched, since the limit applies to the whole send.
        if (paths.Count > MaxAttachments)
        {
            return string.Format(FileTexts.Refused_TooMany, MaxAttachments);
        }

        var allowed = string.Format(FileTexts.Refused_Allowed, MaxAttachments);
        // If a message quotes /d/a.pdf, both /d/a and /d/a.pdf occur in it, so the longest match
        // is taken.
        var which = paths.OrderByDescending(p => p.Length).FirstOrDefault(p => core.Message.Contains(p, StringComparison.Ordinal));
        if (which is null)
        {
            return string.Format(FileTexts.Refused_One, allowed);
        }

        var name = ChatRules.FileName(which);
        var extension = Extension(name);
        // The detail is whatever follows "path: ". For "/d/a.pdf: 120 MiB" with file_too_large,
        // detail is "120 MiB" and the result is TooBig, because that arm comes before the PDF one.
        var detail = core.Message.IndexOf(which + ": ", StringComparison.Ordinal) is >= 0 and var at
            ? core.Message[(at + which.Length + 2)..]
            : "";
        // Arms are tried in order, so the more specific ones must stay above the plain
        // file_too_large and file_unsupported arms. invalid has no arm of its own and lands on
        // CannotOpen.
        return core.Code switch
        {
            "file_too_large" when detail.Contains("together", StringComparison.Ordinal) => FileTexts.Refused_Together,
            "file_unsupported" when extension == "pdf" => string.Format(FileTexts.Refused_PdfUnreadable, name),
            "file_no_text" => string.Format(FileTexts.Refused_NoText, name),
            "file_too_large" when detail.Contains("took too long", StringComparison.Ordinal)
                => string.Format(FileTexts.Refused_TooSlow, name),
            "file_too_large" when detail.Contains("MiB", StringComparison.Ordinal)
                => string.Format(FileTexts.Refused_TooBig, name),
            "file_too_large" when extension == "pdf" => string.Format(FileTexts.Refused_PdfTooLong, name),
            "file_too_large" => string.Format(FileTexts.Refused_TooLarge, name),
            // The old Office encodings keep their proper kind name.
            "file_unsupported" when Extension(name) is "doc" or "xls" or "ppt" => string.Format(FileTexts.Refused_OldOffice, name),
            "file_unsupported" when OfficeKind(name) is not null => string.Format(FileTexts.Refused_OfficeUnreadable, name),
            "file_unsupported" => string.Format(FileTexts.Refused_Unsupported, name, allowed),
            _ => string.Format(FileTexts.Refused_CannotOpen, name),
        };
    }
}

// Pictures this client pasted into a draft, kept in a folder of their own.
// `Owns` decides whether a path is one of them.
public sealed class PastedImages(string dir, Func<DateTime>? now = null)
{
    /// <summary>
    /// File names, not full paths, saved during this run. Sweep spares these even though they are
    /// not yet in the index.
    /// </summary>
    private readonly HashSet<string> saved =
        new(FileRules.PathComparer());

    public string Dir { get; } = dir;

    public bool Owns(string path)
    {
        if (Dir.Length == 0 || path.Length == 0)
        {
            return false;
        }

        try
        {
            // Only direct children of Dir count. A picture in a subfolder is not owned.
            var folder = Path.GetDirectoryName(Path.GetFullPath(path));
            return folder != null
                   && string.Equals(folder,
                       Path.GetFullPath(Dir).TrimEnd(Path.DirectorySeparatorChar),
                       OperatingSystem.IsWindows()
                           ? StringComparison.OrdinalIgnoreCase
                           : StringComparison.Ordinal);
        }
        catch (Exception error) when (error is ArgumentException
                                          or NotSupportedException
                                          or PathTooLongException)
        {
            // Malformed paths are simply not owned.
            return false;
        }
    }

    // The names of pasted pictures that went out with a message.
    private string Index => Path.Combine(Dir, "sent.txt");

    // Writes a pasted picture under a fresh name; null when the disk refuses.
    public string? Save(ReadOnlySpan<byte> png)
    {
        try
        {
            Directory.CreateDirectory(Dir);
            var stamp = (now ?? (() => DateTime.Now))();
            // The stamp has second resolution, so eight GUID characters keep two pastes in the
            // same second apart.
            var path = Path.Combine(Dir, $"paste-{stamp:yyyyMMdd-HHmmss}-{Guid.NewGuid().ToString("N")[..8]}.png");
            // CreateNew never overwrites: a name clash throws IOException, and Save returns null.
            using (var file = new FileStream(path, FileMode.CreateNew))
                file.Write(png);
            // Locked because Sweep reads the set, and recorded only after the bytes are on disk.
            lock (saved) saved.Add(Path.GetFileName(path));
            return path;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    // At start: deletes the pictures pasted before that never went out, sparing the sent ones,
    // those pasted since this run began, and everything while the keep-all marker stands.
    public void Sweep()
    {
        try
        {
            if (!Directory.Exists(Dir) || File.Exists(Path.Combine(Dir, "keep-all")))
            {
                return;
            }

            // Missing index means nothing was sent, so every picture not pasted this run is
            // removed.
            var sent = File.Exists(Index)
                ? File.ReadAllLines(Index).ToHashSet(FileRules.PathComparer())
                : [];
            foreach (var path in Directory.EnumerateFiles(Dir, "*.png"))
            {
                var name = Path.GetFileName(path);
                bool fresh;
                lock (saved) fresh = saved.Contains(name);
                if (!fresh && !sent.Contains(name))
                {
                    // Discard checks Owns again before deleting.
                    Discard(path);
                }
            }
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // An unswept folder only wastes disk.
        }
    }

    public void MarkSent(IEnumerable<string> paths)
    {
        // Paths outside the folder are ignored, so only pictures of this folder enter the index.
        var names = paths.Where(Owns).Select(p => Path.GetFileName(p)).ToList();
        if (names.Count == 0)
        {
            return;
        }

        try
        {
            // Appends, so a name sent twice appears twice.
            File.AppendAllLines(Index, names);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // Without the index, a marker keeps every picture.
            try
            {
                // The marker makes every later Sweep return before deleting anything.
                File.WriteAllText(Path.Combine(Dir, "keep-all"), "");
            }
            catch (Exception keep) when (keep is IOException or UnauthorizedAccessException)
            {
                // A full disk loses the keep, never the send itself.
            }
        }
    }

    // A send that never went out takes its entries back with its
    // attachments, so the next success does not spare the dead paths.
    public void UnmarkSent(IEnumerable<string> paths)
    {
        // Every line with a matching name is removed, whichever send wrote it.
        var names = paths.Where(Owns).Select(Path.GetFileName).ToHashSet(FileRules.PathComparer());
        if (names.Count == 0)
        {
            return;
        }

        try
        {
            // Without an index there is nothing to take back.
            if (File.Exists(Index))
            {
                File.WriteAllLines(Index,
                    File.ReadAllLines(Index).Where(n => !names.Contains(n)));
            }
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // Extra index lines only widen the keep side.
        }
    }

    public void Discard(string path)
    {
        // Deletes only files directly inside Dir, whatever path a caller passes.
        if (!Owns(path))
        {
            return;
        }

        try
        {
            File.Delete(path);
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // A leftover picture only wastes disk.
        }
    }
}

public static class FileText
{
    // Never fails: undecodable bytes come back as U+FFFD.
    public static string Decode(byte[] bytes)
    {
        using var source = new MemoryStream(bytes);
        // A leading byte order mark chooses the encoding, and UTF-8 is used otherwise.
        using var reader = new StreamReader(source, new System.Text.UTF8Encoding(false),
            detectEncodingFromByteOrderMarks: true);
        return reader.ReadToEnd();
    }
}
