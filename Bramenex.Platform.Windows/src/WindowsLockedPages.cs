using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Bramenex.Client.Platform;
using Microsoft.Extensions.Logging;
using Microsoft.Web.WebView2.Core;

namespace Bramenex.Platform.Windows;

/// <summary>Locked pages on WebView2: one browser profile in <c>dir</c>, shared by every page;
/// each page is a child window of the host with a web view inside that runs no script, opens no
/// window and goes nowhere but the page it was given.</summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsLockedPages(string dir, ILogger log) : ILockedPages
{
    // Created on the first page and kept: pages of one profile share one browser process.
    private Task<CoreWebView2Environment>? environment;

    /// <summary>Call on the UI thread that owns <paramref name="parent"/>; the web view comes up
    /// on it after this returns.</summary>
    public ILockedPage Create(nint parent) =>
        new Page(this, Native.CreateWindowEx(0, "Static", null, Native.WS_CHILD | Native.WS_VISIBLE | Native.WS_CLIPCHILDREN,
            0, 0, 0, 0, parent, 0, 0, 0), log);

    private Task<CoreWebView2Environment> Profile() =>
        environment ??= CoreWebView2Environment.CreateAsync(null, dir, null);

    private sealed class Page : ILockedPage
    {
        private readonly ILogger log;
        private CoreWebView2Controller? controller;
        private string? html;
        private int width, height;
        private bool disposed;
        // Set just before our own navigation, so NavigationStarting lets exactly that one pass.
        private bool ours;

        public Page(WindowsLockedPages pages, nint handle, ILogger log)
        {
            Handle = handle;
            this.log = log;
            if (handle == 0)
            {
                log.LogWarning("locked page: no window ({Error})", Marshal.GetLastWin32Error());
                return;
            }
            _ = StartAsync(pages);
        }

        public nint Handle { get; }
        public event Action? Failed;

        private async Task StartAsync(WindowsLockedPages pages)
        {
            try
            {
                var made = await (await pages.Profile()).CreateCoreWebView2ControllerAsync(Handle);
                if (disposed) { made.Close(); return; }
                controller = made;
            }
            catch (Exception e) when (e is COMException or WebView2RuntimeNotFoundException or InvalidOperationException or ArgumentException)
            {
                log.LogWarning("locked page: web view not available ({Error})", e.Message);
                Failed?.Invoke();
                return;
            }

            var view = controller.CoreWebView2;
            var settings = view.Settings;
            settings.IsScriptEnabled = false;
            settings.IsWebMessageEnabled = false;
            settings.AreHostObjectsAllowed = false;
            settings.AreDevToolsEnabled = false;
            settings.AreDefaultContextMenusEnabled = false;
            settings.IsStatusBarEnabled = false;
            view.NavigationStarting += (_, e) =>
            {
                // A link, a redirect or a form goes nowhere.
                if (ours) ours = false;
                else e.Cancel = true;
            };
            view.NewWindowRequested += (_, e) => e.Handled = true;
            view.ProcessFailed += (_, e) =>
            {
                log.LogWarning("locked page: {Kind} ({Reason})", e.ProcessFailedKind, e.Reason);
                Failed?.Invoke();
            };

            // What came before the web view was up.
            Resize(width, height);
            if (html is { } pending) Show(pending);
        }

        public void Resize(int width, int height)
        {
            (this.width, this.height) = (width, height);
            if (controller is not null) controller.Bounds = new System.Drawing.Rectangle(0, 0, width, height);
        }

        public void Show(string html)
        {
            this.html = html;
            if (controller is null) return;
            try
            {
                ours = true;
                controller.CoreWebView2.NavigateToString(html);
            }
            catch (ArgumentException e)
            {
                // Over the two megabytes NavigateToString takes.
                ours = false;
                log.LogInformation("locked page: not shown ({Error})", e.Message);
                Failed?.Invoke();
            }
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            controller?.Close();
            controller = null;
            if (Handle != 0) Native.DestroyWindow(Handle);
        }
    }
}
