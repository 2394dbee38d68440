namespace Bramenex.Client.Core;

/// <summary>A spawned bramenex-core: its readiness line and its end.</summary>
public interface ICoreProcess : IDisposable
{
    /// <summary>The next line off stdout, or null once it has closed.</summary>
    Task<string?> ReadLineAsync(CancellationToken ct);

    bool HasExited { get; }
    int? ExitCode { get; }
    Task WaitForExitAsync(CancellationToken ct);

    /// <summary>
    /// Closing stdin is the first way to stop it, and Kill comes only after the grace runs out.
    /// </summary>
    void CloseStandardInput();
    void Kill();
}
