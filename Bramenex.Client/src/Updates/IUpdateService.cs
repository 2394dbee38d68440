namespace Bramenex.Client.Updates;

/// <summary>Checks for, downloads and applies newer builds, and reports where that stands.</summary>
public interface IUpdateService
{
    UpdateState State { get; }
    string CurrentVersion { get; }
    bool AutomaticChecks { get; set; }

    /// <summary>
    /// The handler receives the new state, so it need not read State again.
    /// </summary>
    event EventHandler<UpdateState> StateChanged;

    Task CheckAsync(CancellationToken ct = default);
    Task DownloadAsync(CancellationToken ct = default);
    /// <summary>
    /// One call for both steps, where CheckAsync alone leaves a newer build at Available.
    /// </summary>
    Task CheckAndDownloadAsync(CancellationToken ct = default);
    /// <summary>
    /// Only ReadyToRestart has a downloaded build, so this has something to switch to only from
    /// that status.
    /// </summary>
    void RestartToApply();
}

/// <summary>Where an update check currently stands.</summary>
public enum UpdateStatus
{
    /// <summary>No update URL set for this channel.</summary>
    NotConfigured,

    /// <summary>A development build the installer never installed.</summary>
    NotInstalled,

    /// <summary>Nothing checked yet this run.</summary>
    Idle,

    /// <summary>Asking the place the builds live.</summary>
    Checking,

    /// <summary>Running the newest build.</summary>
    UpToDate,

    /// <summary>A newer build is on offer, not yet downloaded.</summary>
    Available,

    /// <summary>A newer build is on offer, being downloaded now.</summary>
    Downloading,

    /// <summary>Downloaded, waiting on a restart to switch over.</summary>
    ReadyToRestart,

    /// <summary>A check or download went wrong, the reason is on the state.</summary>
    Failed,
}
