using Avalonia.Controls;
using Bramenex.Client.ViewModels;
using Bramenex.Ui.Views;

namespace Bramenex.Ui;

/// <summary>
/// The one window: the shell over its view model, the keyboard shortcuts, and what the close
/// button means, which the background host decides.
/// </summary>
public sealed class MainWindow : Window
{
    /// <summary>With a tray: the close button hides the window after this has run.</summary>
    public Func<Task>? HideOnClose { get; set; }

    /// <summary>Without a tray: the close button quits through this.</summary>
    public Action? QuitOnClose { get; set; }

    public MainWindow(ShellViewModel shell)
    {
        Title = "Bramenex";
        Width = 1180;
        Height = 760;
        MinWidth = 640;
        MinHeight = 480;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Icon = AppIcon.ForWindow();
        DataContext = shell;
        Content = new ShellView();
        Shortcuts.Attach(this);
    }

    /// <summary>Shows the window, restored and in front; a hidden or minimised window comes back.</summary>
    public void BringToFront()
    {
        if (!IsVisible) Show();
        if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
        Activate();
    }

    protected override void OnClosing(WindowClosingEventArgs e)
    {
        base.OnClosing(e);
        // Only the user's own close is taken over; a shutdown closes the window for good.
        if (e.Cancel || e.IsProgrammatic || e.CloseReason != WindowCloseReason.WindowClosing) return;
        if (HideOnClose is { } hide)
        {
            e.Cancel = true;
            _ = HideAsync(hide);
        }
        else if (QuitOnClose is { } quit)
        {
            // The quit flow asks first where it must, and shuts the lifetime down itself.
            e.Cancel = true;
            quit();
        }
    }

    /// <summary>The one-time hint is said while the window is still there to say it in.</summary>
    private async Task HideAsync(Func<Task> hide)
    {
        await hide();
        Hide();
    }
}
