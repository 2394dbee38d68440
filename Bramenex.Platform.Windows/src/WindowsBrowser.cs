using System.Diagnostics;
using Bramenex.Client.Platform;

namespace Bramenex.Platform.Windows;

/// <summary><c>ShellExecute</c> — the URL goes to whatever handler the system has
/// registered for it; only URLs that <see cref="BrowserUrls"/> allows are opened.</summary>
public sealed class WindowsBrowser : IBrowser
{
    private readonly Action<ProcessStartInfo> start;

    public WindowsBrowser() : this(info =>
    {
        // The process handle is released at once; the launched handler is not waited on.
        using var process = Process.Start(info);
    }) { }

    internal WindowsBrowser(Action<ProcessStartInfo> start) => this.start = start;

    public bool Open(Uri url)
    {
        // Checked before any process is started; a rejected URL returns false.
        if (!BrowserUrls.Opens(url)) return false;
        try
        {
            // AbsoluteUri, the escaped form of the URL.
            start(new ProcessStartInfo(url.AbsoluteUri) { UseShellExecute = true });
            return true;
        }
        catch (Exception e) when (e is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            return false;
        }
    }
}
