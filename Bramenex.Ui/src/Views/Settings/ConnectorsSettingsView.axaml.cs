/*
 * Loads the view's XAML, starts a refresh whenever a ConnectorsSettingsViewModel becomes the data
 * context, and turns button clicks into edits of its New* fields and runs of its AddCommand. Every
 * handler does nothing when the data context is another type.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using Bramenex.Contracts.Mailboxes;
using Bramenex.Ui.ViewModels;
using Bramenex.Ui.ViewModels.Settings;

namespace Bramenex.Ui.Views.Settings;

public sealed partial class ConnectorsSettingsView : UserControl
{
    public ConnectorsSettingsView() => AvaloniaXamlLoader.Load(this);

    protected override void OnDataContextChanged(System.EventArgs e)
    {
        base.OnDataContextChanged(e);
        // The refresh task is not awaited, so this handler returns before the refresh finishes.
        if (DataContext is ConnectorsSettingsViewModel vm)
            vm.RefreshAsync().ConfigureAwait(false);
    }

    private void OnOther(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not ConnectorsSettingsViewModel vm) return;
    }

    private void OnMail(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not ConnectorsSettingsViewModel vm) return;
        // This only pre-fills the form for a mail connector. Nothing is added until AddCommand
        // runs.
        vm.NewName = "mail";
        vm.NewKind = ConnectorKind.Mail;
        vm.NewDisplayName = "Posta (IMAP + SMTP)";
    }

    private void OnAdd(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not ConnectorsSettingsViewModel vm) return;
        vm.AddCommand.Execute(null);
        // The fields are cleared only after Execute, so they still hold the entered values while
        // it runs. NewKind keeps its value.
        vm.NewName = ""; vm.NewDisplayName = ""; vm.NewKey = ""; vm.NewBaseUrl = "";
    }

    private void OnAddMail(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not ConnectorsSettingsViewModel vm) return;
        // Unlike OnAdd, this leaves the form fields filled after the command runs.
        vm.AddCommand.Execute(null);
    }
}
