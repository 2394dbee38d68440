/*
 * Registers update services and runs the app around them. Run first tries to apply an update that
 * is ready and allowed by the startup marker; success ends the process before any UI starts.
 * Otherwise it forwards second-instance launches to the main window and starts automatic checks,
 * the first after two minutes and then every 24 hours. It then runs the app, cancels the checks
 * and hands over to the updater on exit. Feed URL and version come from entry-assembly attributes.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Avalonia;
using Avalonia.Threading;
using Bramenex.Client.Core;
using Bramenex.Client.Background;
using Bramenex.Client.Platform;
using Bramenex.Client.State;
using Bramenex.Client.Updates;
using Bramenex.Client.ViewModels;
using Bramenex.Client.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Bramenex.Ui;

public static class UpdatesHost
{
  private static readonly TimeSpan FirstCheck = TimeSpan.FromMinutes(2);
  private static readonly TimeSpan CheckInterval = TimeSpan.FromHours(24);
  public static IServiceCollection AddBramenexUpdates(this IServiceCollection services, UpdateFeed? feed, Func<IServiceProvider, UpdateFeed, IUpdateBackend>? backend)
  {
    // A backend is built only when both feed and factory are non-null; otherwise UpdateService
    // gets a null backend.
    services.AddSingleton(sp => new UpdateService(feed, feed is null || backend is null ? null : backend(sp, feed), BuildVersion(), BramenexHost.Logger(sp, "updates"), () => sp.GetRequiredService<IAppLifetime>().Quit(), sp.GetService<IAppSettings>()));
    services.AddSingleton<IUpdateService>(sp => sp.GetRequiredService<UpdateService>());
    services.AddSingleton(sp => new UpdatePrompt(sp.GetRequiredService<IUpdateService>(), sp.GetRequiredService<IDialogs>(), sp.GetRequiredService<IUiDispatcher>(), sp.GetRequiredService<IAppSettings>(), () => sp.GetRequiredService<MainWindow>().IsVisible, sp.GetService<Bramenex.Client.Meetings.MeetingsModel>()));
    return services;
  }
  public static int Run(AppBuilder builder, IServiceProvider services, SingleInstance instance, string dataDir, string[] args)
  {
    UpdateService updates = services.GetRequiredService<UpdateService>();
    // Returning 0 exits without starting the UI, because the update is being applied.
    if (ApplyWaiting(updates, dataDir, StartAtLoginCommand.LaunchedAtLogin(args), BramenexHost.Logger(services, "app"))) return 0;
    // Activation requests are marshalled onto the UI thread before touching the window.
    instance.Listen(() => Dispatcher.UIThread.Post(() => services.GetRequiredService<MainWindow>().BringToFront()));
    using CancellationTokenSource checks = new();
    // The check task is not awaited; it runs alongside the UI until the token is cancelled after
    // Run returns.
    updates.RunAutomaticChecksAsync(FirstCheck, CheckInterval, checks.Token);
    int code = BramenexHost.Run(builder, services, args);
    checks.Cancel();
    updates.HandOverOnExit();
    return code;
  }
  private static bool ApplyWaiting(UpdateService updates, string dataDir, bool launchedAtLogin, ILogger log)
  {
    try
    {
      // The conditions short-circuit in order: the marker is read only when an update is
      // ReadyToRestart, and applying happens only if the marker allows it.
      return updates.State.Status == UpdateStatus.ReadyToRestart &&
        StartupUpdate.ShouldApply(StartupUpdate.MarkerIn(dataDir), updates.State.Version) &&
        updates.ApplyBeforeStart(launchedAtLogin);
    }
    catch (Exception e)
    {
      log.LogWarning("update at start failed: {Error}", ExceptionText.ForLog(e));
      return false;
    }
  }
  public static string? BuildFeed() => Assembly.GetEntryAssembly()?
    .GetCustomAttributes<AssemblyMetadataAttribute>()
    .FirstOrDefault(a => a.Key == "BramenexUpdateFeedUrl")?.Value;
  public static string BuildVersion()
  {
    string? version = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
    // Build metadata after '+' is dropped, for example "1.4.0+abc123" becomes "1.4.0", and a
    // missing attribute yields "0.0.0".
    return string.IsNullOrEmpty(version) ? "0.0.0" : version.Split('+')[0];
  }
}
