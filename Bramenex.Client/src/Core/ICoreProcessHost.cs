namespace Bramenex.Client.Core;

/// <summary>Starts bramenex-core: the one process-creation point for client chrome.</summary>
public interface ICoreProcessHost
{
    /// <summary>
    /// The returned process is IDisposable, so whoever calls Start disposes it.
    /// </summary>
    ICoreProcess Start(CoreStartInfo info);
}
