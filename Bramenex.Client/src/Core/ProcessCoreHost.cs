/*
 * Starts an external executable with all three standard streams redirected as UTF-8, its working
 * directory set to the executable's folder, and an environment made only of the given variables.
 * Once it is running, the virtual hook runs. If the hook throws, the whole process tree is killed
 * and disposed before the exception is rethrown. Non-empty standard error lines are then logged,
 * and a wrapper around the process is returned that reads standard output line by line and reports
 * its exit state.
 */
using System.Diagnostics;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Bramenex.Client.Core;

/// <summary>Spawns <c>coworkd</c> out of process.</summary>
public class ProcessCoreHost : ICoreProcessHost
{
    private readonly ILogger log;

    public ProcessCoreHost(ILogger? log = null) => this.log = log ?? NullLogger.Instance;

    public ICoreProcess Start(CoreStartInfo info)
    {
        var psi = new ProcessStartInfo(info.Executable)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true,
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8,

            // coworkd runs from its executable's own directory.
            WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(info.Executable)) ?? ""
        };
        // Clearing first means the child inherits none of this process's variables, only those in
        // info.Environment.
        psi.Environment.Clear();
        foreach (var (k, v) in info.Environment)
            psi.Environment[k] = v;

        var p = Process.Start(psi) ?? throw new InvalidOperationException("coworkd did not start");
        // The hook runs before stderr reading starts and before any wrapper exists, so a failure
        // here leaves no caller holding a live process.
        try { OnStarted(p); }
        catch
        {
            // The core must never outlive a failed start.
            try { p.Kill(entireProcessTree: true); } catch (Exception ex) when (ex is InvalidOperationException or System.ComponentModel.Win32Exception) { }
            p.Dispose();
            throw;
        }
        p.ErrorDataReceived += (_, e) =>
        {
            // Empty lines are skipped, and so is the null that marks the end of the stream.
            if (e.Data is { Length: > 0 } line) log.LogInformation("coworkd: {Line}", line);
        };
        p.BeginErrorReadLine();
        return new ProcessCore(p);
    }

    /// <summary>Seam for subclasses. Runs before the first read.</summary>
    protected virtual void OnStarted(Process process) { }

    private sealed class ProcessCore(Process p) : ICoreProcess
    {
        public Task<string?> ReadLineAsync(CancellationToken ct) => p.StandardOutput.ReadLineAsync(ct).AsTask();
        public bool HasExited
        {
            get
            {
                try { return p.HasExited; }
                // The process handle was invalidated (disposed) — there is nothing left to wait for.
                catch (InvalidOperationException) { return true; }
            }
        }
        /// <summary>
        /// This stays null while the process is still running.
        /// </summary>
        public int? ExitCode => HasExited ? p.ExitCode : null;
        public Task WaitForExitAsync(CancellationToken ct) => p.WaitForExitAsync(ct);

        // A closed/broken stdin is benign — the reader hits EOF (or throws) anyway.
        public void CloseStandardInput() { try { p.StandardInput.Close(); } catch (IOException) { } }
        public void Kill()
        {
            // Errors are swallowed so Kill can be called after the process has already exited.
            try { p.Kill(entireProcessTree: true); }
            catch (InvalidOperationException) { }
            catch (System.ComponentModel.Win32Exception) { }
        }
        public void Dispose() => p.Dispose();
    }
}
