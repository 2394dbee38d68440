/*
 * The assembly attribute makes this class the headless test application, so its BuildAvaloniaApp
 * builds every Avalonia test in the assembly from the program's own builder with UseHeadless. The
 * tests check that the window reaches the shell, and that an unfindable core shows the trouble
 * panel until Retry finds it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Bramenex.Client.ViewModels;
using Bramenex.Ui.Views;

[assembly: AvaloniaTestApplication(typeof(Bramenex.Ui.Tests.ShellTests))]

namespace Bramenex.Ui.Tests;

/// <summary>The program's own composition (the portable branch of Main) under Avalonia.Headless,
/// against the stand-in core built beside the tests.</summary>
public sealed class ShellTests() : AppTest("bramenex-ui-")
{
    public static AppBuilder BuildAvaloniaApp() => Bramenex.App.Program.BuildAvaloniaApp().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    [AvaloniaFact]
    public async Task The_window_reaches_the_shell_once_the_stand_in_core_is_ready()
    {
        var shell = Open();
        var view = (ShellView)window!.Content!;

        await Until(() => shell.IsReady);

        // Once ready, neither the starting panel nor the trouble panel may be visible.
        Assert.False(view.FindControl<StackPanel>("StartingPanel")!.IsVisible);
        Assert.False(view.FindControl<Border>("TroublePanel")!.IsVisible);
    }

    [AvaloniaFact]
    public async Task A_missing_core_shows_the_trouble_screen_and_retry_tries_again()
    {
        // COWORKD_PATH is pointed at a path under the data directory that nothing creates.
        environment["COWORKD_PATH"] = Path.Combine(dataDir, "no-coworkd-here");
        var shell = Open();
        var view = (ShellView)window!.Content!;

        await Until(() => shell.IsTrouble);
        Assert.True(view.FindControl<Border>("TroublePanel")!.IsVisible);

        // The core turns up; Retry finds it.
        environment["COWORKD_PATH"] = Coworkd;
        // Retry is run through its Command after the variable points at the real core again.
        view.FindControl<Button>("RetryButton")!.Command!.Execute(null);
        await Until(() => shell.IsReady);
    }
}
