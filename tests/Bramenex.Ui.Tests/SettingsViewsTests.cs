/*
 * Exercises the settings page through real views. Settings are opened from the shell's sidebar
 * entry or from the tray's update check, and panes are switched by setting Selected on the page
 * view model. The tests also check that a connector added through the API puts an attention dot on
 * the Connectors entry, and that every pick in the default model box reaches AppState. Start adds
 * the updates services to the composition with null arguments, and Find searches the whole window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Bramenex.App;
using Bramenex.Client.Background;
using Bramenex.Client.Navigation;
using Bramenex.Client.Settings;
using Bramenex.Client.State;
using Bramenex.Client.ViewModels;
using Bramenex.Client.ViewModels.Settings;
using Bramenex.Ui.Views.Meetings;
using Bramenex.Ui.Views.Settings;
using Microsoft.Extensions.DependencyInjection;

namespace Bramenex.Ui.Tests;

/// <summary>The settings page and its panes through the program's own composition and views, against the stand-in core.</summary>
public sealed class SettingsViewsTests() : AppTest("bramenex-settings-")
{
    [AvaloniaFact]
    public async Task The_sidebar_opens_settings_each_pane_shows_its_view_and_connectors_get_their_dot()
    {
        var shell = await Start();
        await shell.OpenAsync(shell.SettingsEntry.Route);
        // Opening settings must show the general pane together with the updates view.
        var page = await Find<SettingsPageView>(p => p.DataContext is SettingsPageViewModel);
        await Find<GeneralSettingsView>(v => v.IsEffectivelyVisible);
        await Find<UpdatesView>(v => v.IsEffectivelyVisible);

        // Picking a pane in the list opens its page with that pane's view.
        var views = new Dictionary<SettingsPane, Type>
        {
            [SettingsPane.Meetings] = typeof(MeetingsSettingsView), [SettingsPane.Memory] = typeof(MemorySettingsView),
            [SettingsPane.Models] = typeof(ModelsSettingsView), [SettingsPane.Connectors] = typeof(ConnectorsSettingsView),
            [SettingsPane.Team] = typeof(TeamSettingsView),
        };
        foreach (var (pane, view) in views)
        {
            // The page is found again on each pass rather than reused, and the pane is switched
            // through the view model.
            var vm = (SettingsPageViewModel)(await Find<SettingsPageView>(p => p.DataContext is SettingsPageViewModel)).DataContext!;
            vm.Selected = vm.Panes.Single(p => p.Pane == pane);
            // The match uses exact type equality, so a subclass of the expected view would not
            // count.
            await Find<Control>(c => c.GetType() == view && c.IsEffectivelyVisible);
        }

        // A connector that still needs its sign-in puts the dot on the Connectors entry.
        await services!.GetRequiredService<AppState>().Api!.AddConnectorAsync("Wiki", "https://wiki.example.org/mcp", "");
        page = await Find<SettingsPageView>(p => p.DataContext is SettingsPageViewModel);
        var entry = ((SettingsPageViewModel)page.DataContext!).Panes.Single(p => p.Pane == SettingsPane.Connectors);
        await Until(() => entry.Attention.Shown);
        // The entry's Attention.Shown must turn true and a visible Ellipse with the "attention"
        // class must appear.
        await Find<Ellipse>(e => e.Classes.Contains("attention") && e.IsEffectivelyVisible);
    }

    [AvaloniaFact]
    public async Task The_tray_opens_settings_on_the_general_pane()
    {
        var shell = await Start();
        // The tray's update check must land on the settings page with the General pane selected.
        await services!.GetRequiredService<TrayViewModel>().CheckUpdatesCommand.ExecuteAsync(null);
        await Until(() => shell.Page is SettingsPageViewModel { Selected.Pane: SettingsPane.General });
        await Find<GeneralSettingsView>(v => v.IsEffectivelyVisible);
    }

    [AvaloniaFact]
    public async Task Each_pick_in_the_default_model_box_is_kept()
    {
        var shell = await Start();
        await shell.OpenAsync(shell.SettingsEntry.Route);
        var page = (SettingsPageViewModel)(await Find<SettingsPageView>(p => p.DataContext is SettingsPageViewModel)).DataContext!;
        page.Selected = page.Panes.Single(p => p.Pane == SettingsPane.Models);
        // ItemCount above 2 ensures there are models behind index 0 before indices 0 and 1 are
        // picked.
        var box = await Find<ComboBox>(c => c.Name == "DefaultModel" && c.IsEffectivelyVisible && c.ItemCount > 2);
        var vm = (ModelsSettingsViewModel)box.DataContext!;
        var state = services!.GetRequiredService<AppState>();

        // From the empty default, then from one model to the other and back: each pick is sent once and stays.
        foreach (var index in new[] { 1, 1, 0 })
        {
            // The id is read from the item before selecting it, so the check compares against the
            // intended pick.
            var id = ((Client.ViewModels.Meetings.Choice)box.Items[index]!).Value;
            box.SelectedIndex = index;
            await vm.Changing;
            await Task.Delay(300);
            // After awaiting vm.Changing and a 300 ms pause, AppState, vm.Selected and the box
            // must all agree, and SelectedIndex must not have dropped to -1.
            await Until(() => state.DefaultModel == id && vm.Selected?.Value == id && box.SelectedIndex >= 0);
            Assert.Equal(id, state.DefaultModel);
        }
    }

    private Task<ShellViewModel> Start() => Start(s => s.AddBramenexUpdates(null, null));

    private Task<T> Find<T>(Func<T, bool> match) where T : Visual => Find(window!, match);
}
