using Avalonia.Controls.ApplicationLifetimes;
using Bramenex.Client;
using Bramenex.Client.Background;
using Bramenex.Client.Meetings;
using Bramenex.Client.Navigation;
using Bramenex.Client.Platform;
using Bramenex.Client.State;
using Bramenex.Client.Updates;
using Bramenex.Client.ViewModels;
using Bramenex.Client.ViewModels.Routines;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using IAppLifetime = Bramenex.Client.ViewModels.IAppLifetime;
using IAppSettings = Bramenex.Client.Platform.IAppSettings;

namespace Bramenex.Ui;

/// <summary>
/// Where background presence is wired: which notification gateway runs, and what the window's close
/// button means. Together these decide whether the app lives on after its window is gone — logout
/// ends the session, quit the process — so the decision belongs with the host, not the view.
/// </summary>
public static class BackgroundHost
{
    /// <summary>The services background presence needs — window-agnostic, so the app can resolve
    /// them before any window exists.</summary>
    public static IServiceCollection AddBramenexBackground(this IServiceCollection services)
    {
        //routines — the registry over the client's record store, the single notifier that starts and
        //reports them, and the one toast gateway (null where the shell has none)
        services.TryAddSingleton<INotifications, NoNotifications>();
        // INotifications above is TryAdd, so a registration made earlier wins; NoNotifications is
        // only the fallback.
        services.AddSingleton(sp => new RoutinesContext(
            sp.GetRequiredService<AppState>(), sp.GetRequiredService<INavigator>(),
            sp.GetRequiredService<IDialogs>()));

        //quit flow — one owner for the closing confirmation, the in-flight check and the single
        //shared teardown, so the tray, the window close button and ⌘Q cannot drift apart
        services.AddSingleton(sp =>
        {
            // UpdateService is resolved optionally at quit time; when none is registered, no
            // restart counts as asked.
            var flow = new QuitFlow(sp.GetRequiredService<QuitGuard>(), sp.GetRequiredService<AppState>(),
                sp.GetRequiredService<IDialogs>(), sp.GetRequiredService<IAppSettings>(),
                restarting: () => sp.GetService<UpdateService>()?.RestartAsked ?? false);
            //declined after an in-app relaunch: the download relaunches from the exit hook as well,
            //so the pending cleanup is withdrawn before the old exit proceeds
            flow.RestartCancelled += () => sp.GetService<UpdateService>()?.CancelApplyOnExit();
            return flow;
        });

        //tray — activate shows the window; the settings item drives the SAME navigator as the window does.
        services.AddSingleton(sp => new TrayViewModel(
            sp.GetRequiredService<AppState>(),
            () => ShowWindow(sp),
            sp.GetRequiredService<IAppLifetime>(),
            updates: sp.GetService<IUpdateService>(),
            showUpdates: () => Open(sp, new Route.Settings(SettingsPane.General))));

        //notifier — shows notifications, opens their route on activation, and asks whether the window
        //is visible and active
        services.AddSingleton(sp => new RoutineNotifier(
            sp.GetRequiredService<AppState>(), sp.GetRequiredService<INotifications>(),
            route => Open(sp, route),
            () =>
            {
                var window = sp.GetRequiredService<MainWindow>();
                // The window counts as in view only when it is both visible and focused.
                return window is not null && window.IsVisible && window.IsActive;
            }));
        return services;
    }

    /// <summary>The window's close behaviour and the tray — started once the window exists, and held for
    /// the session. Returns undo for the notifier and the tray both, so sign-out and dispose detach the
    /// same handlers they attached.</summary>
    public static IDisposable Start(IServiceProvider services, out bool icon)
    {
        //The platform's gateway, not the lifetime: the web shell never has one, and starting the
        //lifetime there would start the very read the demand-driven tray deferral exists to prevent.
        var logger = BramenexHost.Logger(services, "app");
        // The tray is shown when the platform reports it available or no ITraySupport is
        // registered, and only with a running Avalonia application.
        var tray = (services.GetService<ITraySupport>()?.Available ?? true) && Avalonia.Application.Current is { } ui
            ? TrayHost.Show(ui, services.GetRequiredService<TrayViewModel>(), logger) : null;

        // Whether a tray actually exists, not whether one was wanted, decides the close behaviour.
        icon = tray is not null;
        CloseBehaviour(services.GetRequiredService<MainWindow>(), services.GetRequiredService<QuitFlow>(),
            services.GetRequiredService<IAppLifetime>(), icon);

        var notifier = services.GetRequiredService<RoutineNotifier>();

        // The notifier is disposed first, then the tray if one was shown.
        return new Undo(() => { notifier.Dispose(); tray?.Dispose(); });
    }

    /// <summary>The window's close button, with a tray the app lives on; without one, closing ends the
    /// process — a headless service has no tray to come back to. Declining the quit confirmation keeps
    /// the window open.</summary>
    public static void CloseBehaviour(MainWindow window, QuitFlow flow, IAppLifetime lifetime,
        bool icon)
    {
        // The flow learns whether a tray exists before any close is handled.
        flow.Icon = icon;
        // Exactly one of the two handlers is set: with a tray, closing goes through the quit flow;
        // without one, closing quits the lifetime.
        window.HideOnClose = icon ? flow.WindowClosingAsync : null;
        window.QuitOnClose = icon ? null : lifetime.Quit;
    }

    /// <summary>Shows the window and verifies — one route truth, so the route-to-window contract cannot fork.</summary>
    private static Task<bool> Open(IServiceProvider services, Route route)
    {
        // The window is assigned and raised before navigation, so the route opens in a window the
        // user can see.
        ShowWindow(services);
        return services.GetRequiredService<ShellViewModel>().OpenAsync(route);
    }

    /// <summary>
    /// Works whether or not the lifetime already holds the window, which it does not yet after a
    /// hidden start.
    /// </summary>
    public static void ShowWindow(IServiceProvider services)
    {
        // The same singleton created at startup; ??= never replaces a window the lifetime already
        // holds.
        var window = services.GetRequiredService<MainWindow>();
        //single visual-root discipline: the MainWindow created at startup becomes THE lifetime.MainWindow
        //(single truth)
        if (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime
            is { } desktop)
            desktop.MainWindow ??= window;
        // Raised on every call, even when the window was already assigned.
        window.BringToFront();
    }

    /// <summary>
    /// Adapts a single action to IDisposable, so Start can hand back one undo for the notifier and
    /// the tray.
    /// </summary>
    private sealed class Undo(Action undo) : IDisposable
    {
        public void Dispose() => undo();
    }
}
