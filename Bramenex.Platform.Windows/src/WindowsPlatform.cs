using System.Runtime.Versioning;
using System.Security.Principal;
using Bramenex.Client.Logging;
using Microsoft.Extensions.Logging;

namespace Bramenex.Platform.Windows;

/// <summary>What the start needs to know about this Windows session: who the user is, where the
/// data lives, and where a crash is written down.</summary>
public static class WindowsPlatform
{
    /// <summary>The folder under the local app data that holds everything of the app's.</summary>
    internal const string FolderName = "Bramenex";

    /// <summary>The user's SID, which scopes the single-instance lock to this user.</summary>
    [SupportedOSPlatform("windows")]
    public static string UserSid() =>
        WindowsIdentity.GetCurrent().User?.Value ?? throw new InvalidOperationException("no user SID");

    /// <summary><c>%LOCALAPPDATA%\Bramenex</c>, read from the environment the start took; the
    /// folder the system names is the fallback when the variable is missing or empty.</summary>
    public static string DataDir(IReadOnlyDictionary<string, string> environment)
    {
        var local = environment.TryGetValue("LOCALAPPDATA", out var value) && !string.IsNullOrWhiteSpace(value)
            ? value
            : Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        return Path.Combine(local, FolderName);
    }

    /// <summary>A crash is written to our own log, and Windows Error Reporting is told not to
    /// send a report of this program anywhere.</summary>
    public static void KeepCrashesLocal(ILogger log)
    {
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            log.LogCritical("crash: {Error}", e.ExceptionObject is Exception ex ? ExceptionText.ForLog(ex) : e.ExceptionObject?.ToString());
        // A faulted task nobody awaited is logged and marked seen, rather than lost.
        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            log.LogError("unobserved task failure: {Error}", ExceptionText.ForLog(e.Exception));
            e.SetObserved();
        };

        if (!OperatingSystem.IsWindows() || Environment.ProcessPath is not { } exe) return;
        // Per user; a nonzero HRESULT leaves reporting as it was, which is only logged.
        var code = Native.WerAddExcludedApplication(exe, false);
        if (code != 0) log.LogWarning("error reporting: exclusion refused ({Code:X8})", code);
    }
}
