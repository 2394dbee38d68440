using System;
using System.Threading;
using System.Threading.Tasks;
using Bramenex.Client.Logging;
using Bramenex.Client.Platform;
using Microsoft.Extensions.Logging;

namespace Bramenex.Client.Updates;

/// <summary>
/// Updates the user asked for, and nothing more: a check once a day while the application runs and the user has not turned
/// it off, and a download of what it finds. Nothing here applies a release on its own; a release is only handed to the
/// updater once a restart to apply it was asked for. See <see cref="IUpdateService"/>.
/// </summary>
public sealed class UpdateService : IUpdateService
{
    /// <summary>Where the automatic daily check is remembered between runs, in the app-specific settings; anything but
    /// "false" leaves it on.</summary>
    public const string AutomaticChecksKey = "updatesAutomatic";

    private readonly IUpdateBackend? backend;
    private readonly Action? quit;
    private readonly IAppSettings settings;
    private readonly ILogger log;
    /// <summary>
    /// Guards offer, ready, applyOnExit, busy and writes to State.
    /// </summary>
    private readonly Lock sync = new();
    /// <summary>
    /// The last release a check found that is not yet downloaded or pending.
    /// </summary>
    private UpdateOffer? offer;
    /// <summary>
    /// The downloaded release waiting for a restart, possibly left over from an earlier run.
    /// </summary>
    private UpdateOffer? ready;
    private bool applyOnExit;
    private bool busy;

    /// <param name="backend">The updater the build names; null leaves the status at <see cref="UpdateStatus.NotConfigured"/>.</param>
    /// <param name="buildVersion">This build's own version, from metadata: what is shown unless the backend reports otherwise.</param>
    /// <param name="quit">Ends the process; a restart to apply a release is combined with this.</param>
    public UpdateService(UpdateFeed? feed, IUpdateBackend? backend, string? buildVersion, ILogger? log = null, Action? quit = null,
        IAppSettings? settings = null)
    {
        this.log = log ?? Microsoft.Extensions.Logging.Abstractions.NullLogger.Instance;
        this.quit = quit;
        this.settings = settings ?? new MemorySettings();
        CurrentVersion = buildVersion;
        State = new UpdateState(UpdateStatus.NotConfigured);
        // With either one missing, backend stays null, so Begin, CanCheck and
        // RunAutomaticChecksAsync all do nothing.
        if (feed is null || backend is null)
        {
            return;
        }
        // Asked first, so a build that is not installed is told it cannot update this way, rather than checking a feed.
        try
        {
            if (!backend.IsInstalled)
            {
                State = new UpdateState(UpdateStatus.NotInstalled);
                return;
            }
            CurrentVersion = backend.CurrentVersion ?? buildVersion;
            // A release downloaded in an earlier run is picked up, so the state starts at
            // ReadyToRestart.
            ready = backend.PendingRestart;
        }
        catch (Exception e)
        {
            this.log.LogWarning("updates unavailable: {Error}", ExceptionText.ForLog(e));
            CurrentVersion = buildVersion;
            return;
        }
        // The backend is kept only once it cannot throw, so a build whose backend fails still reports `NotConfigured`.
        this.backend = backend;
        State = Resting(new UpdateState(UpdateStatus.Idle));
    }

    public UpdateState State { get; private set; }

    public string? CurrentVersion { get; }

    public event EventHandler<UpdateState>? StateChanged;

    public bool AutomaticChecks
    {
        // A missing value counts as on; only the exact text "false" turns checks off.
        get => settings.Get(AutomaticChecksKey) != "false";
        set => settings.Set(AutomaticChecksKey, value ? "true" : "false");
    }

    public bool CanCheck
    {
        get { lock (sync) { return backend is not null && !busy; } }
    }

    public async Task CheckAsync(CancellationToken ct = default)
    {
        if (!Begin(() => new UpdateState(UpdateStatus.Checking)))
        {
            return;
        }
        UpdateState next;
        try
        {
            // backend is non-null here because Begin returned true.
            var found = await backend!.CheckAsync(ct).ConfigureAwait(false);
            log.LogInformation("update check: {Result}", found is null ? "up to date" : "available " + found.Version);
            lock (sync)
            {
                // Asking again while one is waiting reports it waiting, not a fresh offer of the same version.
                offer = found?.Version == ready?.Version ? null : found;
                // For example, with 1.2 ready, a check finding 1.2 rests at ReadyToRestart 1.2,
                // while one finding 1.3 reports Available 1.3.
                next = offer is null ? Resting(new UpdateState(UpdateStatus.UpToDate)) : new UpdateState(UpdateStatus.Available, offer.Version);
            }
        }
        catch (Exception) when (ct.IsCancellationRequested)
        {
            // Shutdown or a new check: not a failure to report.
            next = Resting(new UpdateState(UpdateStatus.Idle));
        }
        catch (Exception e)
        {
            log.LogWarning("update check failed: {Error}", ExceptionText.ForLog(e));
            next = Resting(new UpdateState(UpdateStatus.Failed));
        }
        End(next);
    }

    public async Task DownloadAsync(CancellationToken ct = default)
    {
        UpdateOffer? target = null;
        if (!Begin(() =>
        {
            var offered = offer;
            // A download starts from Available, or as a retry after a failed download of the same
            // version. A failed check carries no version, so it does not qualify.
            if (offered is null || (State.Status != UpdateStatus.Available && (State.Status != UpdateStatus.Failed || State.Version != offered.Version)))
            {
                return null;
            }
            return new UpdateState(UpdateStatus.Downloading, (target = offered).Version);
        }))
        {
            return;
        }
        UpdateState next;
        try
        {
            // Each progress report carries the version, so reports from a download that has since
            // ended are dropped.
            await backend!.DownloadAsync(target!, percent => Progress(target!.Version, percent), ct).ConfigureAwait(false);
            lock (sync)
            {
                ready = target;
            }
            next = new UpdateState(UpdateStatus.ReadyToRestart, target!.Version, 100);
            log.LogInformation("update downloaded: {Version}", target.Version);
        }
        catch (Exception) when (ct.IsCancellationRequested)
        {
            // A cancelled download returns to Available with the offer kept, so it can be started
            // again.
            next = new UpdateState(UpdateStatus.Available, target!.Version);
        }
        catch (Exception e)
        {
            log.LogWarning("update download failed: {Error}", ExceptionText.ForLog(e));
            next = new UpdateState(UpdateStatus.Failed, target!.Version);
        }
        End(next);
    }

    public async Task CheckAndDownloadAsync(CancellationToken ct = default)
    {
        await CheckAsync(ct).ConfigureAwait(false);
        if (State.Status == UpdateStatus.Available)
        {
            await DownloadAsync(ct).ConfigureAwait(false);
        }
    }

    public void RestartToApply()
    {
        if (!MarkApplyOnExit())
        {
            return;
        }
        log.LogInformation("restart to apply asked");
        // Without quit, the release is only marked; HandOverOnExit hands it over later.
        quit?.Invoke();
    }

    public bool RestartAsked { get { lock (sync) { return applyOnExit; } } }

    public void CancelApplyOnExit()
    {
        lock (sync)
        {
            applyOnExit = false;
        }
    }

    public bool HandOverOnExit() => HandOver(silent: false, []);

    /// <summary>
    /// Hands the marked release to the updater and names whether that worked; on failure the <c>Failed</c> status is
    /// published instead.
    /// </summary>
    private bool HandOver(bool silent, string[] restartArgs)
    {
        UpdateOffer next;
        lock (sync)
        {
            // The mark is cleared inside the lock before handing over, so two callers cannot hand
            // over the same release twice.
            if (!applyOnExit || ready is null)
            {
                return false;
            }
            applyOnExit = false;
            next = ready;
        }
        try
        {
            // ready is only ever set after the backend was kept or through it, so backend is
            // non-null here.
            backend!.ApplyAndRestart(next, silent, restartArgs);
            log.LogInformation("update handed to the updater: {Version}", next.Version);
            return true;
        }
        catch (Exception e)
        {
            log.LogWarning("update apply failed: {Error}", ExceptionText.ForLog(e));
            // ready stays set, so a later check comes to rest at ReadyToRestart again and the
            // restart can be asked for once more.
            Set(new UpdateState(UpdateStatus.Failed, next.Version));
            return false;
        }
    }

    /// <summary>
    /// Nothing is handed over unless the mark could be set.
    /// </summary>
    public bool ApplyBeforeStart(bool launchedAtLogin = false) => MarkApplyOnExit()
        // A login start hands over silently and relaunches with --autostart.
        && (launchedAtLogin ? HandOver(silent: true, ["--autostart"]) : HandOverOnExit());

    public async Task RunAutomaticChecksAsync(TimeSpan firstDelay, TimeSpan interval, CancellationToken ct,
        Func<TimeSpan, CancellationToken, Task>? delay = null)
    {
        if (backend is null)
        {
            return;
        }
        delay ??= Task.Delay;
        try
        {
            // The first check waits for firstDelay and does not run at start-up.
            await delay(firstDelay, ct).ConfigureAwait(false);
            while (!ct.IsCancellationRequested)
            {
                // The setting is read each round, so switching it takes effect at the next
                // interval without a restart.
                if (AutomaticChecks)
                {
                    await CheckAndDownloadAsync(ct).ConfigureAwait(false);
                }
                // The interval counts from the end of a check, not its start.
                await delay(interval, ct).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Asked to stop, possibly while a check was running: ending quietly is the contract, not a failure to report.
        }
    }

    /// <summary>
    /// Marks a finished release to be applied once the application is gone, if there is one and no operation is running.
    /// </summary>
    private bool MarkApplyOnExit()
    {
        lock (sync)
        {
            if (busy || State.Status != UpdateStatus.ReadyToRestart || ready is null)
            {
                return false;
            }
            applyOnExit = true;
            return true;
        }
    }

    /// <summary>The status a finished check comes to rest in, which is the one holding a release pending, if one is pending.</summary>
    private UpdateState Resting(UpdateState otherwise)
    {
        lock (sync)
        {
            return ready is null ? otherwise : new UpdateState(UpdateStatus.ReadyToRestart, ready.Version, 100);
        }
    }

    /// <summary>Claims the one operation; false is an operation already running, or nothing to start.</summary>
    private bool Begin(Func<UpdateState?> first)
    {
        UpdateState? next;
        lock (sync)
        {
            // The start condition runs inside the lock, so testing it and claiming busy happen as
            // one step.
            if (backend is null || busy || (next = first()) is null)
            {
                return false;
            }
            busy = true;
            State = next;
        }
        // Handlers run outside the lock, so one that waits on another thread using sync cannot
        // stall the service.
        StateChanged?.Invoke(this, next);
        return true;
    }

    private void End(UpdateState next)
    {
        lock (sync)
        {
            busy = false;
            State = next;
        }
        StateChanged?.Invoke(this, next);
    }

    private void Set(UpdateState next)
    {
        lock (sync)
        {
            State = next;
        }
        StateChanged?.Invoke(this, next);
    }

    /// <summary>Progress is only recorded while the release it belongs to is still being downloaded, and never moves back.</summary>
    private void Progress(string version, int percent)
    {
        UpdateState changed;
        lock (sync)
        {
            // A late report from a download that is no longer current is dropped.
            if (State.Status != UpdateStatus.Downloading || State.Version != version)
            {
                return;
            }
            var clamped = Math.Clamp(percent, 0, 100);
            // Repeats and backward steps are dropped: for example, 40 after 42 raises nothing.
            if (clamped <= State.Percent)
            {
                return;
            }
            changed = State = State with { Percent = clamped };
        }
        StateChanged?.Invoke(this, changed);
    }
}
