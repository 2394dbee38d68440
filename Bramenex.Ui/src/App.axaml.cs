using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;
using Avalonia.Threading;
using FluentAvalonia.Styling;

namespace Bramenex.Ui;

/// <summary>
/// Hands the main window to the desktop lifetime, either at once or deferred when starting hidden.
/// </summary>
public sealed class App : Application
{
    /// <summary>Creates the main window when the lifetime starts.</summary>
    public static Func<MainWindow>? CreateMainWindow { get; set; }

    /// <summary>True when the app starts from the login item: no window until the user asks for one,
    /// living in the tray. Set by the host before the lifetime starts.</summary>
    public static bool StartHidden { get; set; }

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        // Without a desktop lifetime or a factory, no window is created at all.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop
            && CreateMainWindow is { } create)
        {
            // Created in both cases; a hidden start only delays handing it to the lifetime.
            var window = create();
            if (StartHidden)
                // Assigned only once the lifetime has started (desktop run starts after framework
                // init on the same dispatcher), so the window is not shown at start.
                Dispatcher.UIThread.Post(() =>
                {
                    // ??= keeps any window assigned before this posted action runs.
                    desktop.MainWindow ??= window;
                });
            else
                desktop.MainWindow = window;
        }
        base.OnFrameworkInitializationCompleted();
    }
}
