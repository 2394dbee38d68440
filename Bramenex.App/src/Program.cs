using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Avalonia;
using Bramenex.Client;
using Bramenex.Client.Audio;
using Bramenex.Client.Background;
using Bramenex.Client.Chats;
using Bramenex.Client.Core;
using Bramenex.Client.Fakes;
using Bramenex.Client.Logging;
using Bramenex.Client.Platform;
using Bramenex.Client.Updates;
using Bramenex.Platform.Updates;
using Bramenex.Platform.Windows;
using Bramenex.Ui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Velopack;
using Velopack.Locators;

namespace Bramenex.App;

/// <summary>
/// Composition root: only here may every layer meet. Everything else belongs in
/// Bramenex.Client.Core and Bramenex.Ui, where the same composition runs under
/// Avalonia.Headless in the tests.
///
/// The single-instance lock comes BEFORE the data dir is guarded, so a double launch
/// answers at once. coworkd runs in a Job that dies with us.
/// </summary>
public static class Program
{
    /// <summary>
    /// Velopack's hooks run FIRST and their processes never reach the lock, the logger
    /// or the rest of the host.
    /// </summary>
    [STAThread]
    public static int Main(string[] args)
    {
        // On uninstall, before the files go: the point of a full uninstall is that
        // nothing is left behind, and an autostart entry pointed at an app that is
        // gone would be exactly that.
        System.Exception? velopackFailed = null;
        try
        {
            UpdateStartup.App()
                .OnBeforeUninstallFastCallback(_ => WindowsStartAtLogin.Remove())
                .Run();
        }
        catch (System.Exception exception)
        {
            // Not fatal: the app runs on, updates are simply switched off (the
            // backend is null) and the failure line says why.
            velopackFailed = exception;
        }

        // One code path for the environment, read before the guard and the
        // single-instance lock.
        var environment = BramenexHost.EnvironmentNow();

        // Elsewhere (Linux, X11) the project's portable classes stand in for the Windows ones.
        if (!OperatingSystem.IsWindows())
        {
            return RunPortable(environment, args);
        }

        // Before touching the data dir at all: a second launch must see "already
        // running" at once.
        using var singleInstance = SingleInstance.TryAcquire(
            "Local\\eu.calrefen.bramenex",
            WindowsPlatform.UserSid());
        if (singleInstance is null)
        {
            // Exit code 0, with no data dir, logger or Job created: a duplicate launch leaves
            // nothing behind.
            return 0;
        }

        var dataDir = WindowsPlatform.DataDir(environment);

        // Before anything in the data dir is read. Synchronous: every later read then
        // sees the repaired data dir.
        var guard = new WindowsDataDirGuard(null);
        // This same instance is registered as IDataDirGuard below, so the container holds the
        // guard that already did the start repair.
        guard.PrepareAtStart(dataDir);

        // 1024L * 1024L is 1,048,576 bytes, the size value handed to the file provider.
        using var logger = new FileLoggerProvider(Path.Combine(dataDir, "app", "logs"), 1024L * 1024L);

        // Bootstrap logger, created before the container exists: the one line that
        // must survive a broken core is the one recorded here.
        var log = logger.CreateLogger("app");

        // After the logger exists, and before the first thing that can crash: from
        // here a crash reaches our log.
        WindowsPlatform.KeepCrashesLocal(log);
        if (velopackFailed is not null)
        {
            log.LogWarning("updates unavailable: {Error}", ExceptionText.ForLog(velopackFailed));
        }

        // Using declarations dispose in reverse order at the end of Main: the provider goes first,
        // then this Job, then the file logger, and the single-instance lock last. The lock is
        // therefore held until everything else has shut down.
        using var job = new JobObject();

        // The sibling tools resolve against the app's base directory, not the working directory,
        // so a start from another folder still finds them.
        var baseDir = AppContext.BaseDirectory;

        // Null when Velopack is not active; the reason is in the failure line above.
        var installed = velopackFailed is null ? Installed() : null;

        var services = new ServiceCollection()

            // The container logs to the same files as the bootstrap logger.
            .AddSingleton<ILoggerProvider>(logger)
            .AddSingleton(new CoreOptions
            {
                Environment = environment,
                DataDir = dataDir,
                Binary = Path.Combine(baseDir, "coworkd.exe"),

                // Siblings of coworkd.exe.
                PdfTool = Path.Combine(baseDir, "bramenex-pdf.exe"),
                AsrTool = Path.Combine(baseDir, "bramenex-asr.exe"),
            })

            // One Job per host: killing coworkd stops its tree; and when the host
            // itself dies, every process in the Job goes with it.
            .AddSingleton<ICoreProcessHost>(sp => new WindowsCoreProcessHost(job, BramenexHost.Logger(sp, "coworkd")))

            // The sibling of the secrets file, not a value in it, protected with
            // DPAPI.
            .AddSingleton<ISecretsKeyStore>(new FileSecretsKeyStore(FileSecretsKeyStore.PathIn(dataDir), new DpapiKeyProtector()))
            .AddSingleton<IDataDirGuard>(guard)

            // Hardware reads stop here: the audio library stays out of every
            // headless test.
            .AddSingleton<WasapiAudioDevices>()
            .AddSingleton<IAudioDevices>(sp => sp.GetRequiredService<WasapiAudioDevices>())
            .AddSingleton<IRecorder, WasapiRecorder>()
            .AddSingleton<System.Func<IAudioPlayer>>(() => new WasapiPlayer())
            .AddSingleton(new WindowsShell())
            .AddSingleton<IShell>(sp => sp.GetRequiredService<WindowsShell>())
            .AddSingleton<IFileShell>(sp => sp.GetRequiredService<WindowsShell>())
            .AddSingleton<IPdfPages>(sp => new WindowsPdfPages(BramenexHost.Logger(sp, "preview")))

            // The WebView2 profile folder lives inside the data dir.
            .AddSingleton<ILockedPages>(sp => new WindowsLockedPages(Path.Combine(dataDir, "app", "webview"), BramenexHost.Logger(sp, "preview")))
            .AddSingleton<IBrowser, WindowsBrowser>()
            .AddSingleton<ISleepGuard, WindowsSleepGuard>();

        // The autostart entry points at the installed executable when there is one,
        // else at this process.
        var launcher = installed?.ExecutablePath ?? System.Environment.ProcessPath ?? Path.Combine(baseDir, "Bramenex.exe");

        // The fallback chain: installed executable, then this process's path (which may be null),
        // then Bramenex.exe in the base directory.
        var provider = services
            .AddSingleton<IStartAtLogin>(new WindowsStartAtLogin(launcher, "Bramenex"))

            // The AUMID is the installed one's when there is one, so a toast is
            // attributed to one identity; a development start passes null.
            .AddSingleton<INotifications>(sp => new WindowsNotifications(installed?.AppUserModelId, BramenexHost.Logger(sp, "notifications")))
            .AddBramenex()
            .AddBramenexUpdates(
                UpdateFeed.Resolve(UpdatesHost.BuildFeed(), environment),
                (_, feed) =>
                {
                    // Holding null because Velopack failed is the "unavailable"
                    // state.
                    return velopackFailed is null ? UpdateStartup.Backend(feed, log) : null;
                })
            .BuildServiceProvider();
        // Instances handed to AddSingleton as objects (the logger, the guard, the shell, the key
        // store) are not disposed by the container. The provider is disposed here before the job
        // and logger end, so services that log while disposing still reach the files.
        using (provider)
        {
            // Its result is the process exit code, and the lock passes in with it.
            return UpdatesHost.Run(BuildAvaloniaApp(), provider, singleInstance, dataDir, args);
        }
    }

    /// <summary>
    /// The start on systems other than Windows: the same lock, log and host; the data dir
    /// follows XDG, the core comes from COWORKD_PATH or beside this program.
    /// </summary>
    private static int RunPortable(IReadOnlyDictionary<string, string> environment, string[] args)
    {
        // One per user across sessions: a `Local\` name would be one per terminal session here.
        using var singleInstance = SingleInstance.TryAcquire("eu.calrefen.bramenex", System.Environment.UserName,
            scope: new NamedWaitHandleOptions { CurrentUserOnly = true, CurrentSessionOnly = false });
        if (singleInstance is null)
        {
            return 0;
        }
        var dataDir = environment.GetValueOrDefault("XDG_DATA_HOME") is { Length: > 0 } xdg
            ? Path.Combine(xdg, "bramenex")
            : Path.Combine(environment.GetValueOrDefault("HOME") ?? ".", ".local", "share", "bramenex");
        // The key file's folder is the user's alone.
        Directory.CreateDirectory(Path.Combine(dataDir, "app"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        using var logger = new FileLoggerProvider(Path.Combine(dataDir, "app", "logs"), 1024L * 1024L);
        PlatformTexts.Desktop = Desktop.Linux;
        using var provider = new ServiceCollection()
            .AddSingleton<ILoggerProvider>(logger)
            .AddPortable(environment, dataDir)
            .AddBramenex()
            .AddBramenexUpdates(null, null)
            .BuildServiceProvider();
        return UpdatesHost.Run(BuildAvaloniaApp(), provider, singleInstance, dataDir, args);
    }

    /// <summary>The project's portable classes where Windows has its own; the tests compose the same.</summary>
    public static IServiceCollection AddPortable(this IServiceCollection services, IReadOnlyDictionary<string, string> environment, string dataDir) => services
        .AddSingleton(new CoreOptions { Environment = environment, DataDir = dataDir, Binary = Path.Combine(AppContext.BaseDirectory, "coworkd"), PdfTool = Path.Combine(AppContext.BaseDirectory, "bramenex-pdf") })
        .AddSingleton<ICoreProcessHost>(sp => new ProcessCoreHost(BramenexHost.Logger(sp, "coworkd")))
        .AddSingleton<ISecretsKeyStore>(new FileSecretsKeyStore(FileSecretsKeyStore.PathIn(dataDir), new FileKeyProtector()))
        .AddSingleton<IAudioDevices>(new FakeAudioDevices())
        .AddSingleton<IRecorder>(new FakeRecorder())
        .AddSingleton<System.Func<IAudioPlayer>>(() => new FakeAudioPlayer())
        .AddSingleton(new XdgShell())
        .AddSingleton<IShell>(sp => sp.GetRequiredService<XdgShell>())
        .AddSingleton<IFileShell>(sp => sp.GetRequiredService<XdgShell>())
        .AddSingleton<IBrowser, WindowsBrowser>()
        .AddSingleton<ISleepGuard, NoSleepGuard>()
        .AddSingleton<IStartAtLogin, NoStartAtLogin>()
        .AddSingleton<INotifications, NoNotifications>()
        .AddSingleton<ITraySupport>(new SessionBusTray(environment));

    /// <summary>Linux: a 0600 key file. The key stays as it is, in a folder only the user can open.</summary>
    private sealed class FileKeyProtector : IKeyProtector
    {
        public byte[] Protect(byte[] key) => key;
        public byte[] Unprotect(byte[] blob) => blob;
    }

    /// <summary>The tray icon lives on the session bus; without one there is no tray to come back to.</summary>
    private sealed class SessionBusTray(IReadOnlyDictionary<string, string> environment) : ITraySupport
    {
        public bool Available => environment.ContainsKey("DBUS_SESSION_BUS_ADDRESS");
    }

    /// <summary>
    /// Linux: <c>xdg-open</c> opens a file the way the desktop would, after the checks WindowsShell
    /// makes, on this system's path rules; a file is shown by opening its folder. No handler names here.
    /// </summary>
    internal sealed class XdgShell(Action<ProcessStartInfo>? start = null, Func<string, bool>? exists = null) : IShell, IFileShell
    {
        private readonly Action<ProcessStartInfo> start = start ?? (info => { using var _ = Process.Start(info); });
        private readonly Func<string, bool> exists = exists ?? File.Exists;

        public string? AppName(string path) => null;

        bool IFileShell.Open(string path) =>
            FileRules.Opens(path) && FileRules.IsPlain(path) && exists(path) && XdgOpen(path);

        public void ShowInFolder(string path)
        {
            // Exists-gated, as Open is.
            if (!FileRules.IsPlain(path) || !exists(path)) return;
            XdgOpen(Path.GetDirectoryName(path)!);
        }

        public void Open(string path) => XdgOpen(path);

        // A path that isn't a file is opened itself, as a folder.
        public void ShowInExplorer(string path) => XdgOpen(File.Exists(path) ? Path.GetDirectoryName(path)! : path);

        // Only Windows has ms-settings: pages.
        public void OpenSettings(string uri) { }

        private bool XdgOpen(string path)
        {
            // ArgumentList hands the path over as one argument; failures to start are false.
            var info = new ProcessStartInfo("xdg-open") { UseShellExecute = false };
            info.ArgumentList.Add(path);
            try { start(info); return true; }
            catch (System.Exception e) when (e is System.ComponentModel.Win32Exception or InvalidOperationException) { return false; }
        }
    }

    /// <summary>No inhibitor here: the system's own idle rule stands.</summary>
    private sealed class NoSleepGuard : ISleepGuard
    {
        public void KeepAwake(bool awake) { }
    }

    /// <summary>
    /// The installed executable and its AppUserModelId. Null when Velopack runs
    /// without an installation.
    /// </summary>
    private static (string ExecutablePath, string AppUserModelId)? Installed()
    {
        // Only IO, access and invalid-operation failures are swallowed here; any other exception
        // leaves Main.
        try
        {
            // A null CurrentlyInstalledVersion means Velopack runs without an installation; all
            // four parts must be present to build a path.
            if (VelopackLocator.IsCurrentSet && VelopackLocator.Current is { CurrentlyInstalledVersion: not null } locator && locator.AppContentDir is { } contentDir && locator.ThisExeRelativePath is { } relative)
            {
                return (Path.Combine(contentDir, relative), locator.AppUserModelId);
            }
        }
        catch (System.Exception exception) when (exception is System.IO.IOException or System.UnauthorizedAccessException or System.InvalidOperationException)
        {
            // Not a checked failure: without the locators the app keeps running.
        }

        // Reached both without an installation and after a swallowed locator failure.
        return null;
    }

    /// <summary>
    /// The unstarted builder, so Avalonia.Headless can drive the same Configure
    /// -> UsePlatformDetect -> UseSkia chain under the tests. Nothing runs until a caller
    /// starts it.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<Bramenex.Ui.App>()
        .UsePlatformDetect()
        .UseSkia();
}
