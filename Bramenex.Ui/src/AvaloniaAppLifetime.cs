using Avalonia.Controls.ApplicationLifetimes;
using Bramenex.Client.Background;
using Microsoft.Extensions.DependencyInjection;
using IAppLifetime = Bramenex.Client.ViewModels.IAppLifetime;

namespace Bramenex.Ui;

/// <summary>Quit from the tray, the trouble screen or an update restart: through the quit flow,
/// which asks where it must, then the desktop lifetime's shutdown.</summary>
public sealed class AvaloniaAppLifetime(IServiceProvider services) : IAppLifetime
{
    public void Quit() => _ = services.GetRequiredService<QuitFlow>()
        .QuitAsync(() => BackgroundHost.ShowWindow(services), Shutdown);

    private static void Shutdown() =>
        (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
}
