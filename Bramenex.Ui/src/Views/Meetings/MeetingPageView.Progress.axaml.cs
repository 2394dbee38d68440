/*
 * Builds two code-defined panels for a meeting page. The first shows a status line, a progress bar
 * and a note while work is running. The second shows a completion message with an action button.
 * Neither panel holds state of its own: the texts, progress values and command all come from
 * bindings resolved against the DataContext the returned control inherits, so the caller must
 * supply an object exposing those property names.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using FluentAvalonia.UI.Controls;

namespace Bramenex.Ui.Views.Meetings;

public sealed partial class MeetingPageView : UserControl {
    internal static Control BuildProgressPanel() {
        var panel = new StackPanel {
            Margin = new Thickness(28, 24, 28, 24),
            Spacing = 12,
            MaxWidth = 560,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        var status = new TextBlock();
        status.Classes.Add("text");
        status.Bind(TextBlock.TextProperty, new Binding("Text"));
        panel.Children.Add(status);

        var progress = new ProgressBar();
        progress.Bind(ProgressBar.ValueProperty, new Binding("Progress"));
        // A maximum of 1 means the bound Progress is read as a fraction, so 0.25 fills a quarter
        // of the bar.
        progress.Maximum = 1;
        progress.Bind(ProgressBar.IsIndeterminateProperty, new Binding("Indeterminate"));
        progress.Width = 360;
        progress.HorizontalAlignment = HorizontalAlignment.Left;
        panel.Children.Add(progress);

        var detail = new TextBlock();
        detail.Classes.Add("explaining");
        detail.Bind(TextBlock.TextProperty, new Binding("Note"));
        panel.Children.Add(detail);

        return panel;
    }

    internal static Control BuildCompletedPanel() {
        var panel = new StackPanel {
            Margin = new Thickness(28, 24, 28, 24),
            Spacing = 14
        };

        var header = new StackPanel {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        panel.Children.Add(header);

        var icon = new FASymbolIcon {
            Symbol = FASymbol.Accept,
            FontSize = 16
        };
        // The icon colour tracks the resource through an observable, so it updates whenever that
        // resource's value changes.
        icon.Bind(FAIconElement.ForegroundProperty, icon.GetResourceObservable("BramenexAccent"));
        header.Children.Add(icon);

        var message = new TextBlock();
        message.Classes.Add("text");
        message.Bind(TextBlock.TextProperty, new Binding("Text"));
        header.Children.Add(message);

        var action = new Button();
        action.Classes.Add("accent");
        action.Bind(ContentControl.ContentProperty, new Binding("FillText"));
        // The button's label and its action both come from the DataContext.
        action.Bind(Button.CommandProperty, new Binding("FillCommand"));
        action.HorizontalAlignment = HorizontalAlignment.Left;
        panel.Children.Add(action);

        return panel;
    }
}
