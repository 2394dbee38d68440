using System.Collections.Concurrent;
using System.Diagnostics;
using Bramenex.Client.Chats;
using Bramenex.Client.Platform;

namespace Bramenex.Platform.Windows;

/// <summary><c>ShellExecuteW</c>, the same call Explorer makes — not
/// CreateProcess, which does nothing with a URL without a registered handler.
///
/// <c>Verb = "open"</c> explicitly, so a directory association whose default verb is
/// "explore" can't hand us a window.
///
/// Files pass <see cref="FileRules.Opens"/> and <see cref="FileRules.IsPlain"/> before anything
/// is started, and a csv is marked as coming from the internet first.</summary>
public sealed class WindowsShell : IShell, IFileShell
{
    private readonly Action<ProcessStartInfo> start;
    private readonly Func<string, bool> exists;
    private readonly Func<string, bool> mark;

    /// <summary>
    /// The Zone.Identifier stream content; ZoneId 3 is the Internet zone.
    /// </summary>
    internal const string ZoneMark = "[ZoneTransfer]\r\nZoneId=3\r\n";

    public WindowsShell() : this(null, null, null) { }

    /// <summary>
    /// Keyed by extension ignoring case; a null answer is cached too and not queried again.
    /// </summary>
    private readonly ConcurrentDictionary<string, string?> apps = new(StringComparer.OrdinalIgnoreCase);

    internal WindowsShell(Action<ProcessStartInfo>? start, Func<string, bool>? exists, Func<string, bool>? mark = null)
    {
        this.start = start ?? Start;
        this.exists = exists ?? File.Exists;
        this.mark = mark ?? MarkFromOutside;
    }

    // Fires for every row in the Files manager, so the registry is read once per
    // extension: associations don't change while the folder is open, and the answer
    // during one session is the answer.
    //
    // The no-program answer comes back as null, as the interface asks.
    public string? AppName(string path) => FileRules.Opens(path) ? apps.GetOrAdd(FileRules.Extension(path), static extension =>
    {
        try
        {
            const uint ASSOCF_NONE = 0;
            const int ASSOCSTR_FRIENDLYAPPNAME = 4;
            // A name that doesn't fit returns a nonzero code and counts as none.
            var buffer = new char[260];
            var size = (uint)buffer.Length;
            var code = Native.AssocQueryString(ASSOCF_NONE, ASSOCSTR_FRIENDLYAPPNAME,
                "." + extension, null, buffer, ref size);
            // size includes the terminating null, so 1 means an empty name.
            if (code != 0 || size <= 1) return null;

            // An empty name or any control character is no answer at all.
            var name = new string(buffer, 0, (int)Math.Min(size - 1, (uint)buffer.Length)).Trim();
            return name.Length == 0 || name.Any(char.IsControl) ? null : name;
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException)
        {
            return null;
        }
    }) : null;

    /// <summary>A csv gets a Zone.Identifier mark (Internet zone) before it is opened, so the
    /// program that opens it treats it as untrusted; if the mark can't be written, nothing opens.</summary>
    bool IFileShell.Open(string path)
    {
        // All checks come before the mark, so a refused path is never written to.
        if (!FileRules.Opens(path) || !FileRules.IsPlain(path, true) || !exists(path)) return false;
        if (FileRules.Extension(path) == "csv" && !mark(path)) return false;
        start(new ProcessStartInfo(path) { UseShellExecute = true, Verb = "open" });
        return true;
    }

    private static bool MarkFromOutside(string path)
    {
        try
        {
            // An alternate data stream; a volume without named streams fails here and the open is refused.
            File.WriteAllText(path + ":Zone.Identifier", ZoneMark, new System.Text.UTF8Encoding(false));
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or NotSupportedException or ArgumentException) { return false; }
    }

    public void ShowInFolder(string path)
    {
        // Exists-gated, as Open is.
        if (!FileRules.IsPlain(path, true) || path.Contains('"') || !exists(path)) return;
        start(new ProcessStartInfo(Explorer, $"/select,\"{path.Replace('/', '\\')}\"")
        {
            UseShellExecute = false,
        });
    }

    public void Open(string path)
    {
        Start(new ProcessStartInfo(path) { UseShellExecute = true });
    }

    public void ShowInExplorer(string path)
    {
        // A path that isn't a file can't be `/select`ed — explorer is handed it to open instead.
        ProcessStartInfo info;
        if (!File.Exists(path))
        {
            info = new ProcessStartInfo(Explorer) { UseShellExecute = false };
            // ArgumentList quotes the path as one argument.
            info.ArgumentList.Add(path);
        }
        else
        {
            info = new ProcessStartInfo(Explorer, $"/select,\"{path}\"") { UseShellExecute = false };
        }
        Start(info);
    }

    /// <summary>
    /// A full path under the Windows folder, not a PATH lookup.
    /// </summary>
    private static string Explorer => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");

    public void OpenSettings(string uri)
    {
        if (!IsSettingsUri(uri)) return;
        Start(new ProcessStartInfo(uri) { UseShellExecute = true });
    }

    internal static bool IsSettingsUri(string uri) =>
        uri.StartsWith("ms-settings:", StringComparison.OrdinalIgnoreCase)
            && !uri.Any(c => char.IsWhiteSpace(c) || c == '"');

    private static void Start(ProcessStartInfo info)
    {
        // Failures to start are swallowed, and the process handle is released at once.
        try { using var _ = Process.Start(info); }
        catch (Exception e) when (e is System.ComponentModel.Win32Exception or InvalidOperationException or FileNotFoundException) { }
    }
}
