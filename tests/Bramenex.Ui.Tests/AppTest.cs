using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;
using Bramenex.App;
using Bramenex.Client.Settings;
using Bramenex.Client.State;
using Bramenex.Client.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace Bramenex.Ui.Tests;

/// <summary>The program's own composition (the portable branch of Main) in a window, against the
/// stand-in core built beside the tests, on a fresh data folder; with the helpers the view tests share.</summary>
public abstract class AppTest(string prefix) : IDisposable
{
    protected static readonly string Coworkd = System.IO.Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "coworkd.exe" : "coworkd");
    protected readonly string dataDir = Directory.CreateTempSubdirectory(prefix).FullName;
    // Read again on each start of the core, so a test can move the core away and back.
    protected readonly Dictionary<string, string> environment = new(BramenexHost.EnvironmentNow()) { ["COWORKD_PATH"] = Coworkd };
    protected ServiceProvider? services;
    protected Window? window;

    public void Dispose()
    {
        if (services is not null)
        {
            services.GetRequiredService<CoreSession>().StopAsync(TimeSpan.FromSeconds(3)).GetAwaiter().GetResult();
            services.Dispose();
        }
        Directory.Delete(dataDir, true);
    }

    /// <summary>Shows the main window and starts the core, as Main does.</summary>
    protected ShellViewModel Open(Func<IServiceCollection, IServiceCollection>? more = null)
    {
        var composed = new ServiceCollection().AddPortable(environment, dataDir).AddBramenex();
        services = (more?.Invoke(composed) ?? composed).BuildServiceProvider();
        window = services.GetRequiredService<MainWindow>();
        window.Show();
        services.GetRequiredService<CoreSession>().Start();
        return (ShellViewModel)window.DataContext!;
    }

    /// <summary>Opens the program and waits for the core; a connection is set up, so the first-run
    /// welcome makes way for the pages.</summary>
    protected async Task<ShellViewModel> Start(Func<IServiceCollection, IServiceCollection>? more = null)
    {
        var shell = Open(more);
        await Until(() => shell.IsReady);
        await services!.GetRequiredService<AppState>().Api!.AddConnectionAsync(new Client.Wire.Bodies.NewConnection("Test", "openai", "", "sk-test"));
        services.GetRequiredService<SetupModel>().FinishWelcome();
        return shell;
    }

    // Runs a button the way a click does: only when it is shown and enabled.
    protected static void Click(Button button)
    {
        Assert.True(button.IsEffectivelyVisible && button.IsEffectivelyEnabled, "button can't be clicked");
        Assert.True(button.Command?.CanExecute(button.CommandParameter) ?? false, "button does nothing");
        button.Command!.Execute(button.CommandParameter);
    }

    protected static IEnumerable<Button> Buttons(Visual root) => root.GetVisualDescendants().OfType<Button>();

    protected async Task<T> Find<T>(Visual root, Func<T, bool> match) where T : Visual
    {
        T? found = null;
        await Until(() => (found = root.GetVisualDescendants().OfType<T>().FirstOrDefault(match)) is not null);
        return found!;
    }

    // Where a timed-out wait stood: the views in the window.
    protected virtual string Where() => window is null ? "" : string.Join(",", window.GetVisualDescendants().OfType<UserControl>().Select(c => c.GetType().Name));

    protected async Task Until(Func<bool> done)
    {
        var end = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            window?.UpdateLayout();
            if (done()) return;
            Assert.True(DateTime.UtcNow < end, "timed out: " + Where());
            await Task.Delay(50);
        }
    }
}
