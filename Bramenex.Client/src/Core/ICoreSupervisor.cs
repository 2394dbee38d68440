using Bramenex.Client.Api;

namespace Bramenex.Client.Core;

/// <summary>
/// Launches the core and constructs its <see cref="CoreApi"/>.
/// </summary>
public interface ICoreSupervisor
{
    /// <summary>The one running core's API, launching it first when none is; concurrent callers share one launch.</summary>
    /// <param name="ct">Cancels a launch before its handshake.</param>
    Task<CoreApi> EnsureRunningAsync(CancellationToken ct = default);

    /// <summary>Ends an owned core (an attached one is left alone): close stdin, wait the grace, kill the leftovers.</summary>
    /// <param name="grace">How long the child gets to end by itself.</param>
    Task StopAsync(TimeSpan grace);
}
