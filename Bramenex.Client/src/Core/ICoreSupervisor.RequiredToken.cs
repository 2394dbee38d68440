using Bramenex.Client.Api;

namespace Bramenex.Client.Core;

/// <summary>Owns the daemon's lifetime: one instance, started on first need,
/// watched, and stopped on quit.</summary>
public interface ICoreSupervisor
{
    /// <summary>The one <see cref="CoreApi"/> every surface consumes.
    /// Starts bramenex-core on first need.</summary>
    Task<CoreApi> EnsureRunningAsync(CancellationToken ct);

    /// <summary>Close stdin, wait up to the grace, then Kill.</summary>
    Task StopAsync(TimeSpan grace);
}
