using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using Bramenex.Client.ViewModels.Chats;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Chats;

// The chat's file preview: name and closing at the top, the file in the middle.
public sealed partial class PreviewPanelView : UserControl
{
    public PreviewPanelView()
    {
        // Load must run first, because the named controls looked up below exist only after the
        // markup is loaded.
        AvaloniaXamlLoader.Load(this);
        // Clicking any button in the flyout, such as a file row, bubbles up here and closes the
        // flyout once the row's command has run.
        if ((this.FindControl<Button>("FilesButton") ?? throw new InvalidOperationException("FilesButton")).Flyout is Flyout flyout
            && flyout.Content is Control content)
            content.AddHandler(Button.ClickEvent,
                (_, _) => Avalonia.Threading.Dispatcher.UIThread.Post(flyout.Hide), RoutingStrategies.Bubble);
        (this.FindControl<LockedPageView>("PreviewPage") ?? throw new InvalidOperationException("PreviewPage")).Failed
            += () => (DataContext as PreviewViewModel)?.PageFailed();
    }
}
