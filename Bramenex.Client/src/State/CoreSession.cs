using Bramenex.Client.Api;
using Bramenex.Client.Core;
using Bramenex.Client.ViewModels;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Bramenex.Client.State;

/// <summary>The app's single connection to <c>coworkd</c>, exposed as the shell's
/// <see cref="ICoreControl"/>.
///
/// It supervises the connection itself: the core is started through the supervisor and every
/// core event is applied to <see cref="AppState"/> on the UI thread. A missing core, a broken key
/// store or locked secrets are reported and left alone, so the app does not retry at them. Any
/// other failure is retried on a back-off and reported once it keeps recurring.</summary>
public sealed class CoreSession(ICoreSupervisor supervisor, AppState state, IUiDispatcher ui, TimeProvider? time = null, Func<TimeSpan, CancellationToken, Task>? delay = null, ILogger? log = null) : ICoreControl
{
    /// <summary>
    /// Codes that end the loop for good: they are reported without waiting, and only a Retry or a
    /// new Start tries again.
    /// </summary>
    private static readonly HashSet<string> Final = ["core_missing", "key_store", "secrets_locked"];
    /// <summary>
    /// A connection that lasted longer than this resets the failure count to 1 when it ends.
    /// </summary>
    private static readonly TimeSpan Healthy = TimeSpan.FromSeconds(30);

    private readonly TimeProvider time = time ?? TimeProvider.System;
    /// <summary>
    /// In this initializer `time` is still the nullable constructor parameter, not the field, so
    /// the fallback is repeated here. The default delay then runs on the same clock, which lets a
    /// test-supplied TimeProvider drive the back-off.
    /// </summary>
    private readonly Func<TimeSpan, CancellationToken, Task> delay = delay ?? ((d, ct) => Task.Delay(d, time ?? TimeProvider.System, ct));
    private readonly ILogger log = log ?? NullLogger.Instance;
    private CancellationTokenSource? backOff;
    private CancellationTokenSource? stopping;
    private readonly Lock sync = new();
    private Task? loop;
    private bool retryNow;

    /// <summary>Starts the supervision loop unless one is already running.</summary>
    public void Start()
    {
        CancellationToken ct;
        lock (sync)
        {
            if (loop is { IsCompleted: false }) return;
            // A cancelled token source cannot be reset, so each start after a Stop gets a fresh
            // one.
            stopping?.Dispose(); stopping = new();
            ct = stopping.Token;
        }
        // RunAsync checks again under the lock, so only one loop ends up running.
        _ = RunAsync(ct);
    }

    /// The user picked Retry. While a loop is running its back-off is cut short and that same
    /// loop is returned; otherwise a trouble flips to Starting and a new loop is started.
    public Task RetryAsync()
    {
        lock (sync)
        {
            if (loop is { IsCompleted: false } attempt)
            {
                // The flag covers a loop that has not reached its back-off yet: the next back-off
                // is cut before it starts.
                retryNow = true; backOff?.Cancel(); return attempt;
            }
        }
        // Posted rather than awaited; the phase is only changed on the UI thread.
        ui.Post(() => { if (state.Phase == CorePhase.Trouble) state.Phase = CorePhase.Starting; });
        Start();
        lock (sync) return loop ?? Task.CompletedTask;
    }

    /// <summary>The void form the shell binds to a button.</summary>
    public void RetryNow() => _ = RetryAsync();

    /// Quit: stop reconnecting, give the running loop up to <paramref name="grace"/> to end,
    /// then ask the supervisor to stop the daemon within the same grace.
    public async Task StopAsync(TimeSpan grace)
    {
        Task? attempt;
        lock (sync) { stopping?.Cancel(); attempt = loop; }
        // A loop stuck past the grace does not hold up quitting, so the whole call can take up to
        // twice the grace.
        if (attempt is not null) await Task.WhenAny(attempt, Task.Delay(grace, time)).ConfigureAwait(false);
        await supervisor.StopAsync(grace).ConfigureAwait(false);
    }

    /// <summary>Runs until <paramref name="ct"/> is cancelled; reports trouble and retries as
    /// described on this type.</summary>
    /// One loop at a time: a loop that is still running is returned as it is.
    public Task RunAsync(CancellationToken ct)
    {
        // CancellationToken.None means the task always runs LoopAsync, which returns on its own
        // when the token is already cancelled, instead of ending as a cancelled task.
        lock (sync) return loop is { IsCompleted: false } current ? current : loop = Task.Run(() => LoopAsync(ct), CancellationToken.None);
    }

    private async Task LoopAsync(CancellationToken ct)
    {
        var failures = 0;
        while (!ct.IsCancellationRequested)
        {
            // Taken before EnsureRunningAsync, so the uptime that is measured includes startup.
            var started = time.GetTimestamp();
            // Stays the failure when the event stream ends without throwing, so a quiet end counts
            // as the core going down.
            var failure = CoreException.CoreDown("event stream ended");
            try
            {
                var api = await supervisor.EnsureRunningAsync(ct).ConfigureAwait(false);
                // First in the queue, so every event below is applied on top of the new connection.
                await ui.InvokeAsync(() => { state.Api = api; state.BeginConnection(); }).ConfigureAwait(false);
                // Each event waits for the UI before the next is read, so events are applied in
                // order and the stream never runs ahead of the state.
                await foreach (var e in api.EventsAsync(ct).ConfigureAwait(false))
                {
                    await ui.InvokeAsync(() => state.Apply(e)).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { return; }
            catch (Exception e) { failure = e; }

            // Reached after a normal end or a non-cancellation exception, so a Stop that came
            // meanwhile still ends the loop instead of reporting it.
            if (ct.IsCancellationRequested) return;
            // Any exception that is not a CoreException has no code and is always retried.
            var code = (failure as CoreException)?.Code;
            log.LogWarning("coworkd: connection ended ({Code}, {Type})", code ?? "-", failure.GetType().Name);

            if (code is not null && Final.Contains(code))
            {
                await ui.InvokeAsync(() => state.SetTrouble(failure, retrying: false)).ConfigureAwait(false);
                return;
            }

            // A core that stayed up for a while counts as a fresh failure; one that keeps dying
            // is reported after a few attempts.
            failures = time.GetElapsedTime(started) > Healthy ? 1 : failures + 1;
            // Copied for the lambda, which reports this attempt's count. With the phase Starting,
            // trouble shows on the second failure in a row; otherwise on the third.
            var n = failures;
            await ui.InvokeAsync(() =>
            {
                if (n >= 3 || (state.Phase == CorePhase.Starting && n >= 2)) state.SetTrouble(failure, retrying: true);
            }).ConfigureAwait(false);

            using var cut = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // The back-off is published under the lock so RetryAsync can cancel it. A Retry that
            // came before this point cancels it at once.
            lock (sync) { backOff = cut; if (retryNow) cut.Cancel(); retryNow = false; }
            try
            {
                // Failures capped at five, in seconds: 1 s, 2 s, 3 s, 4 s, then 5 s for every
                // later attempt.
                await delay(TimeSpan.FromSeconds(Math.Min(failures, 5)), cut.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested) { continue; }
            catch (OperationCanceledException) { return; }
            finally { lock (sync) backOff = null; }
        }
    }
}
