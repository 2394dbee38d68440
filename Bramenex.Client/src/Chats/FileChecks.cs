using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Bramenex.Client.Chats;

// Where a file is, seen from outside: `There` vs `Gone`, how big, when last changed and what
// kind it is. Two callers need that at once with opposite rules — the client's own finds
// decide by what it CAN open (CanOpen), the desktop Explorer tile by what it WILL (FitsKind);
// both facts and one disk look, so they cannot disagree about the same file.
public sealed record FileFacts(bool There, long Size = 0, DateTime Written = default, bool Fits = false)
{
    public static FileFacts Gone { get; } = new(false);
}

// Looked at once for every path a chat mentions, however many times it comes around. One
// copy of the answers for every view that needs them (cards, strip, panel, Explorer), so the
// filesystem is called once a path, never once a surface. A check never moves the text: it
// returns working from before, and Changed sends the views back for the new picture.
public sealed class FileChecks
{
    private const int Head = 4096;

    /// <summary>
    /// The key is the path plus its roots, so one path asked under different roots gets its own
    /// answer, because the inside check depends on them.
    /// </summary>
    private readonly Dictionary<string, FileFacts> known = new(StringComparer.Ordinal);
    private readonly HashSet<string> looking = new(StringComparer.Ordinal);
    private readonly object gate = new();

    // The last look, so a new one queues behind it: two updates writing the same map order by finishing, not by starting.
    public Task Pending { get; private set; } = Task.CompletedTask;

    public event Action? Changed;

    static string Key(string path, IReadOnlyList<string> roots) =>
        string.Join("\n", roots.Prepend(path));

    // What is already known — filling the map in is LookAt's job.
    public FileFacts? Known(string path, IReadOnlyList<string> roots)
    {
        lock (gate) return known.GetValueOrDefault(Key(path, roots));
    }

    // Looks at all the paths together and `Changed` once, not once each; `again` looks at
    // the ones already known too (the chat reloaded, the pane opened again).
    public void Look(IEnumerable<(string Path, IReadOnlyList<string> Roots)> files, bool again = false)
    {
        List<(string Path, IReadOnlyList<string> Roots)> todo = [];
        lock (gate)
        {
            foreach ((string path, IReadOnlyList<string> roots) in files)
            {
                string key = Key(path, roots);
                // A key already in flight is never queued twice, even with `again`; its running
                // look will record the newer answer.
                if ((again || !known.ContainsKey(key)) && looking.Add(key)) todo.Add((path, roots));
            }
        }
        if (todo.Count == 0) return;
        // Chaining on the previous Pending means that awaiting Pending waits for every look queued
        // so far.
        Pending = Run(todo, Pending);
    }

    async Task Run(List<(string Path, IReadOnlyList<string> Roots)> todo, Task before)
    {
        // A file's size and begin stand still between messages — ask once each.
        List<FileFacts> answers = await Task.Run(() =>
            todo.Select(f => Read(f.Path, f.Roots)).ToList());
        bool moved = false;
        lock (gate)
        {
            for (int i = 0; i < todo.Count; i++)
            {
                string key = Key(todo[i].Path, todo[i].Roots);
                // Clearing `looking` under the same lock as the write means a later Look sees the
                // key either in flight or known, never neither.
                looking.Remove(key);
                // Equal to what is already known: recording it is no change.
                if (!known.TryGetValue(key, out FileFacts? earlier) || earlier != answers[i]) moved = true;
                known[key] = answers[i];
            }
        }
        // This is raised outside the lock, so a handler that calls Known or Look does not run
        // while holding gate.
        if (moved) Changed?.Invoke();
        // The answers are recorded first, and only then does this run wait for the one before it.
        await before;
    }

    // This file, now: the tile, which reads one path at its last save.
    public async Task<FileFacts> Now(string path, IReadOnlyList<string> roots)
    {
        FileFacts facts = await Task.Run(() => Read(path, roots));
        bool moved;
        lock (gate)
        {
            string key = Key(path, roots);
            // This updates the same map as a queued look and notifies the same way, but it is not
            // ordered behind Pending.
            moved = !known.TryGetValue(key, out FileFacts? before) || before != facts;
            known[key] = facts;
        }
        if (moved) Changed?.Invoke();
        return facts;
    }

    // Whether it is there, how big, its begin — in one go. With `roots`: only where the thing
    // it is in too (with links on both sides). Whether opening reads this at all is
    // someone else's call (`CanLook` is the roots' gate; FileRules.Opens the shape's).
    public static FileFacts Read(string path, IReadOnlyList<string> roots)
    {
        try
        {
            // With no roots, there is no containment check at all.
            if (roots.Count > 0)
            {
                string? real = RealPath(path);
                if (real is null) return FileFacts.Gone; // cannot be followed, or too deep to follow
                // Both sides are resolved, so a root reached through a link still contains its
                // files.
                bool inside = roots.Any(root => RealPath(root) is { } realRoot && FileRules.Inside(real, realRoot));
                if (!inside) return FileFacts.Gone;
            }
            FileInfo info = new(path);
            if (!info.Exists || info.Attributes.HasFlag(FileAttributes.Directory)) return FileFacts.Gone;
            // No reading below unless `Opens` allows it: it is the one rule for what is read at all.
            // And the bytes: the kind decides where Explorer sends it (docx is not pdf), and `Opens`
            // needs those bytes first. The file is read once per path; this is only the head.
            byte[] head = new byte[(int)Math.Min(Head, info.Length)];
            int read = 0;
            // An empty file is never opened, and FitsKind gets an empty span.
            if (head.Length > 0 && FileRules.Opens(path))
            {
                using FileStream stream = new(path, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite | FileShare.Delete);
                // A single Read may return fewer bytes than asked. A file that shrinks mid-read
                // ends early, and the span below is cut to `read`.
                while (read < head.Length)
                {
                    int n = stream.Read(head, read, head.Length - read);
                    if (n <= 0) break;
                    read += n;
                }
            }
            return new(true, info.Length, info.LastWriteTimeUtc,
                FileRules.FitsKind(path, head.AsSpan(0, read)));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException
                                    or ArgumentException or NotSupportedException or System.Security.SecurityException)
        { return FileFacts.Gone; }
    }

    // Where this name is for real: who a link resolves to OR the spelled way, cut
    // down so links on both sides still compare (FileRules.Inside does not resolve). `null`
    // when that cannot happen — one link step too many with no answer.
    internal static string? RealPath(string path)
    {
        if (!Path.IsPathFullyQualified(path)) return null; // a relative name can be named in many ways
        string current = path;
        for (int step = 0; step < 16; step++)
        {
            string root = Path.GetPathRoot(current) ?? "";
            string[] names = current[root.Length..].Split(new[] { Path.DirectorySeparatorChar,
                Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            string spelled = root;
            string? followed = null;
            for (int i = 0; i < names.Length; i++)
            {
                spelled = Path.Combine(spelled, names[i]);
                // Only the last name can be a file. Every name before it is a directory.
                FileSystemInfo find = i == names.Length - 1 ? new FileInfo(spelled) : new DirectoryInfo(spelled);
                if (find.LinkTarget is null) continue; // nothing here to follow
                FileSystemInfo? resolved = find.ResolveLinkTarget(true);
                if (resolved is null) return null; // whose it is cannot be followed
                // Example: in /a/b/c, if b links to /x, the next step checks /x/c.
                followed = names.Skip(i + 1).Aggregate(resolved.FullName, Path.Combine);
                break; // the rest of the name lies under what this one resolves to — look there
            }
            // The path is rebuilt from its parts, so repeated and alternate separators come back
            // as single standard ones.
            if (followed is null) return names.Aggregate(root, Path.Combine); // nothing is a link
            current = followed; // one step of sixteen; deeper: answer to nobody
        }
        return null; // a chain that long is where it is a loop — laid out as nobody's
    }
}

// What file the chat knows by a path — and where else it may be (OnDisk for the two places
// of its kind; Fassung tells the versions apart). The sidecar (ChatFile.Persisted) does not
// reach here.
public sealed record ChatFile(string Path, IReadOnlyList<string> Writes)
{
    // No background behind a file's name — the panel's pending line, the card's row and the
    // strip all show it plain.
    public string Name => ChatRules.FileName(Path);

    // The version WITHIN the file — not which file this is (Adds → Replaces → Shows):
    // null when there is no second version; the last one is Last, one before simply Anstelle
    // (why not Before: "before" in a list means something else, and the panel's entry is
    // written to the last version).
    public string? Fassung(string callId)
    {
        // A repeated callId counts at its first position.
        int index = Writes.ToList().IndexOf(callId);
        if (index < 0 || Writes.Count < 2) return null;
        // Example: for Writes [a, b, c], c gives Fassung with 3, and b gives FassungOf with 2 and
        // 3.
        return index == Writes.Count - 1
            ? string.Format(FileTexts.Fassung, Writes.Count)
            : string.Format(FileTexts.FassungOf, index + 1, Writes.Count);
    }
}

// What a tap in a chat opens: always its path; `CallId` is where the thing is seen — the
// one version of a card that was tapped, so the panel agrees with it, which version it shows.
// Everywhere else the last one is right (null).
public sealed record PreviewTarget(string Path, string? CallId = null);
