using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Bramenex.Client.Background;
using Microsoft.Extensions.Logging;
using Windows.UI.Notifications;

namespace Bramenex.Platform.Windows;

/// <summary>Toasts through Windows.UI.Notifications, under the installed app's AppUserModelId.
/// A click runs the notice's <see cref="Notice.Open"/>.</summary>
[SupportedOSPlatform("windows10.0.19041.0")]
public sealed class WindowsNotifications(string? aumid, ILogger log) : INotifications
{
    private ToastNotifier? notifier;

    public void Show(Notice notice)
    {
        try
        {
            // Without an id (a development start) Windows takes the process's own, which an
            // unpackaged start may not have: then the toast fails and is only logged.
            notifier ??= aumid is null ? ToastNotificationManager.CreateToastNotifier() : ToastNotificationManager.CreateToastNotifier(aumid);

            // Title and text as text nodes, so nothing in them is read as markup.
            var xml = ToastNotificationManager.GetTemplateContent(ToastTemplateType.ToastText02);
            var lines = xml.GetElementsByTagName("text");
            lines[0].AppendChild(xml.CreateTextNode(notice.Title));
            lines[1].AppendChild(xml.CreateTextNode(notice.Text));

            var toast = new ToastNotification(xml);
            if (notice.Open is { } open) toast.Activated += (_, _) => open();
            notifier.Show(toast);
        }
        catch (Exception e) when (e is COMException or UnauthorizedAccessException or ArgumentException)
        {
            log.LogWarning("toast not shown ({Code:X8})", e.HResult);
        }
    }
}
