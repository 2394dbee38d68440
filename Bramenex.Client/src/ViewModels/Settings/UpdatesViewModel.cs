using Bramenex.Client.State;
using Bramenex.Client.Updates;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Bramenex.Client.ViewModels.Settings;

/// <summary>The updates card under General: the automatic check, the version, where the updater
/// stands, and the one next step it offers.</summary>
public sealed class UpdatesViewModel : ObservableObject, IDisposable
{
    private readonly IUpdateService service;
    private readonly IUiDispatcher ui;

    public UpdatesViewModel(IUpdateService service, IUiDispatcher ui)
    {
        this.service = service;
        this.ui = ui;
        CheckNowCommand = new AsyncRelayCommand(() => service.CheckAsync());
        DownloadCommand = new AsyncRelayCommand(() => service.DownloadAsync());
        RestartCommand = new RelayCommand(service.RestartToApply);
        service.StateChanged += OnStateChanged;
    }

    public void Dispose() => service.StateChanged -= OnStateChanged;

    // The service reports from its own thread; the card changes on the UI thread.
    private void OnStateChanged(object? sender, UpdateState e) => ui.Post(() => OnPropertyChanged(string.Empty));

    private UpdateState State => service.State;

    public string Title => "Updates";
    public string AutomaticLabel => "Automatisch nach Updates suchen";

    public bool IsAutomatic
    {
        get => service.AutomaticChecks;
        set
        {
            if (service.AutomaticChecks == value) return;
            service.AutomaticChecks = value;
            OnPropertyChanged();
        }
    }

    /// <summary>False for a build the updater can't serve: no feed, or not installed.</summary>
    public bool CanUpdate => State.Status is not (UpdateStatus.NotConfigured or UpdateStatus.NotInstalled);

    public string VersionText => $"Version {service.CurrentVersion}";

    public string StatusText => State.Status switch
    {
        UpdateStatus.NotConfigured => "Für diese Version gibt es keine Updates.",
        UpdateStatus.NotInstalled => "Diese Version wurde nicht installiert und kann sich nicht selbst aktualisieren.",
        UpdateStatus.Checking => "Suche nach Updates …",
        UpdateStatus.UpToDate => "Du hast die neueste Version.",
        UpdateStatus.Available => $"Version {State.Version} ist verfügbar.",
        UpdateStatus.Downloading => $"Version {State.Version} wird geladen … {State.Percent} %",
        UpdateStatus.ReadyToRestart => $"Version {State.Version} ist bereit. Starte Bramenex neu, um sie zu installieren.",
        UpdateStatus.Failed => "Die Suche nach Updates ist fehlgeschlagen.",
        _ => "",
    };

    public double ProgressValue => State.Percent;
    public bool IsDownloading => State.Status == UpdateStatus.Downloading;
    public bool IsUpdateAvailable => State.Status == UpdateStatus.Available;
    public bool IsReadyToRestart => State.Status == UpdateStatus.ReadyToRestart;

    public string CheckNowLabel => "Jetzt suchen";
    public string DownloadLabel => "Herunterladen";
    public string RestartLabel => "Neu starten";
    public IAsyncRelayCommand CheckNowCommand { get; }
    public IAsyncRelayCommand DownloadCommand { get; }
    public IRelayCommand RestartCommand { get; }
}
