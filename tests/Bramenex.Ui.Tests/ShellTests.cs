using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Bramenex.App;
using Bramenex.Client.State;
using Bramenex.Client.ViewModels;
using Bramenex.Ui.Views;
using Microsoft.Extensions.DependencyInjection;

[assembly: AvaloniaTestApplication(typeof(Bramenex.Ui.Tests.ShellTests))]

namespace Bramenex.Ui.Tests;

/// <summary>The program's own composition (the portable branch of Main) under Avalonia.Headless,
/// against the stand-in core built beside the tests.</summary>
public sealed class ShellTests : IDisposable
{
    public static AppBuilder BuildAvaloniaApp() => Bramenex.App.Program.BuildAvaloniaApp().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    private static readonly string Coworkd = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "coworkd.exe" : "coworkd");
    private readonly string dataDir = Directory.CreateTempSubdirectory("bramenex-ui-").FullName;
    private readonly Dictionary<string, string> environment = new(BramenexHost.EnvironmentNow());

    public void Dispose() => Directory.Delete(dataDir, true);

    [AvaloniaFact]
    public async Task The_window_reaches_the_shell_once_the_stand_in_core_is_ready()
    {
        environment["COWORKD_PATH"] = Coworkd;
        await using var services = new ServiceCollection().AddPortable(environment, dataDir).AddBramenex().BuildServiceProvider();
        var (shell, view, core) = Start(services);

        await Until(() => shell.IsReady);

        Assert.False(view.FindControl<StackPanel>("StartingPanel")!.IsVisible);
        Assert.False(view.FindControl<Border>("TroublePanel")!.IsVisible);
        await core.StopAsync(TimeSpan.FromSeconds(3));
    }

    [AvaloniaFact]
    public async Task A_missing_core_shows_the_trouble_screen_and_retry_tries_again()
    {
        environment["COWORKD_PATH"] = Path.Combine(dataDir, "no-coworkd-here");
        await using var services = new ServiceCollection().AddPortable(environment, dataDir).AddBramenex().BuildServiceProvider();
        var (shell, view, core) = Start(services);

        await Until(() => shell.IsTrouble);
        Assert.True(view.FindControl<Border>("TroublePanel")!.IsVisible);

        // The core turns up; Retry finds it.
        environment["COWORKD_PATH"] = Coworkd;
        view.FindControl<Button>("RetryButton")!.Command!.Execute(null);
        await Until(() => shell.IsReady);
        await core.StopAsync(TimeSpan.FromSeconds(3));
    }

    private static (ShellViewModel, ShellView, CoreSession) Start(IServiceProvider services)
    {
        var window = services.GetRequiredService<MainWindow>();
        window.Show();
        var core = services.GetRequiredService<CoreSession>();
        core.Start();
        return ((ShellViewModel)window.DataContext!, (ShellView)window.Content!, core);
    }

    private static async Task Until(Func<bool> done)
    {
        var end = DateTime.UtcNow.AddSeconds(30);
        while (!done())
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            await Task.Delay(50);
        }
    }
}
