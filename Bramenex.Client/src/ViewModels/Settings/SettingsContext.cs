/*
 * Bundles the setup model, platform services and replaceable time, zone, delay and tray hooks that
 * settings panes share, and creates a fresh view model for a requested pane.
 */
using Bramenex.Client.Navigation;
using Bramenex.Client.Platform;
using Bramenex.Client.Settings;

namespace Bramenex.Client.ViewModels.Settings;

public sealed class SettingsContext
{
    public SettingsContext(
        SetupModel setup,
        IDialogs dialogs,
        IAppearance appearance,
        IStartAtLogin startAtLogin)
    {
        Setup = setup;
        Dialogs = dialogs;
        Appearance = appearance;
        StartAtLogin = startAtLogin;
    }

    public SetupModel Setup { get; }

    /// <summary>
    /// Read through Setup on each access, so panes and the setup use the same AppState object.
    /// </summary>
    public Bramenex.Client.State.AppState State => Setup.State;

    public IDialogs Dialogs { get; }

    public IAppearance Appearance { get; }

    public IStartAtLogin StartAtLogin { get; }

    public TimeZoneInfo Zone { get; init; } = TimeZoneInfo.Local;

    /// <summary>
    /// Now, Delay and the other hooks default to system behaviour; init setters let a caller supply
    /// its own.
    /// </summary>
    public Func<DateTimeOffset> Now { get; init; } = () => DateTimeOffset.Now;

    public Func<TimeSpan, CancellationToken, Task> Delay { get; init; } = Task.Delay;

    public Func<object?> Updates { get; init; } = () => null;

    public Func<bool> TrayIcon { get; init; } = () => true;

    /// <summary>
    /// Each call builds a new instance and unknown panes give null; instances such as
    /// ModelsSettingsViewModel are IDisposable and hold watches until disposed.
    /// </summary>
    public object? Pane(SettingsPane pane) => pane switch
    {
        SettingsPane.General => new GeneralSettingsViewModel(this),
        SettingsPane.Memory => new MemorySettingsViewModel(this),
        SettingsPane.Models => new ModelsSettingsViewModel(this),
        SettingsPane.Connectors => new ConnectorsSettingsViewModel(this),
        SettingsPane.Team => new TeamSettingsViewModel(this),
        _ => null
    };
}
