using System.Security.Cryptography;
using System.Text.Json;
using Bramenex.Client.Api;
using Bramenex.Client.Wire;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Bramenex.Client.Core;

/// <summary>
/// Owns <c>coworkd</c>'s lifetime from the tray: launch it with a token the parent generated, wait for the single
/// stdout handshake, and hand back a <see cref="CoreApi"/> bound to the port that line carries.
/// Launches are serialized, so two concurrent callers cannot race two spawns, and an exited child is respawned in place.
/// </summary>
public sealed class CoreSupervisor : ICoreSupervisor
{
    private CoreOptions options;
    private ICoreProcessHost processHost;
    private ISecretsKeyStore? keyStore;
    private IDataDirGuard? guard;
    private readonly ILogger log;
    private readonly SemaphoreSlim gate = new(1, 1);
    private ICoreProcess? process;
    private CoreApi? api;
    private string? secretsKey;
    private volatile bool quitting;

    /// <param name="options">The child's environment, data directory, and bundled binary.</param>
    /// <param name="host">Where the child is launched; the test seam is one fake behind it.</param>
    /// <param name="keyStore">The tray's persistent key for the secret store; null when there is none.</param>
    /// <param name="dataDirGuard">A guard over the data directory; null to skip it.</param>
    /// <param name="log">Where attach, launch, and crash lines go, without secrets.</param>
    public CoreSupervisor(
        CoreOptions options,
        ICoreProcessHost host,
        ISecretsKeyStore? keyStore,
        IDataDirGuard? dataDirGuard = null,
        ILogger? log = null)
    {
        this.options = options;
        this.processHost = host;
        this.keyStore = keyStore;
        this.guard = dataDirGuard;
        this.log = log ?? NullLogger.Instance;
    }

    /// <inheritdoc />
    public async Task<CoreApi> EnsureRunningAsync(CancellationToken ct = default)
    {
        var env = this.options.Environment;
        // Attaching needs all three to hold. A missing token or an invalid URL falls through to a
        // normal launch.
        if (this.options.AllowAttach
            && env.TryGetValue("COWORKD_URL", out string? url)
            && env.TryGetValue("COWORKD_TOKEN", out string? token)
            && Uri.TryCreate(url, UriKind.Absolute, out Uri? baseUrl))
        {
            // An attached core never sets the process, so StopAsync finds none and leaves the
            // attached core running.
            this.api ??= new CoreApi(baseUrl, token, log: this.log);
            return this.api;
        }

        await this.gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Reuse only a live child. An exited one falls through and is respawned in place.
            if (this.api is not null && this.process is {HasExited: false})
            {
                return this.api;
            }
            return await this.SpawnAsync(env, ct).ConfigureAwait(false);
        }
        finally
        {
            this.gate.Release();
        }
    }

    /// <inheritdoc />
    public async Task StopAsync(TimeSpan grace)
    {
        // Set before waiting on the gate, so a spawn holding the gate sees it after its handshake
        // and kills its child.
        this.quitting = true;
        await this.gate.WaitAsync().ConfigureAwait(false);
        try
        {
            ICoreProcess? p = this.process;
            if (p is null)
            {
                return;
            }
            try
            {
                // Closing stdin is the child's cue to end. If the grace runs out, the cancellation
                // lands in the catch and the child is killed.
                p.CloseStandardInput();
                using var wait = new CancellationTokenSource(grace);
                await p.WaitForExitAsync(wait.Token).ConfigureAwait(false);
            }
            catch (Exception e) when (e is OperationCanceledException or IOException or InvalidOperationException)
            {
                p.Kill();
            }
            p.Dispose();
            this.process = null;
            this.api?.Dispose();
            this.api = null;
        }
        finally
        {
            this.gate.Release();
        }
    }

    private async Task<CoreApi> SpawnAsync(IReadOnlyDictionary<string, string> env, CancellationToken ct)
    {
        if (this.quitting)
        {
            throw new OperationCanceledException("the app is quitting");
        }

        // COWORKD_PATH overrides the bundled binary and is removed from the child's environment
        // below.
        string binary = env.GetValueOrDefault("COWORKD_PATH") ?? this.options.Binary;
        if (!File.Exists(binary))
        {
            throw new CoreException("core_missing", "coworkd not found");
        }

        // The data directory is guarded before the secrets key is loaded; a refusal from the guard propagates.
        this.guard?.Prepare(this.options.DataDir);
        // The key is loaded once and cached across respawns. LoadKey may block on the lock file
        // for up to 10 s, so it runs off the caller's thread.
        if (env.GetValueOrDefault("BRAMENEX_NO_KEYCHAIN") != "1" && this.secretsKey is null && this.keyStore is not null)
        {
            this.secretsKey = await Task.Run(this.keyStore.LoadKey, ct).ConfigureAwait(false);
        }

        // A fresh token per launch: 32 random bytes make 64 lowercase hex chars.
        string token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
        // Names are matched case-insensitively on Windows, where environment variable names ignore
        // case.
        var launch = new Dictionary<string, string>(
            env,
            OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal)
        {
            ["COWORKD_TOKEN"] = token,
            ["COWORKD_DATA_DIR"] = this.options.DataDir,
        };
        AddHelper(launch, "COWORKD_PDF_TOOL", this.options.PdfTool);
        AddHelper(launch, "COWORKD_ASR_TOOL", this.options.AsrTool);
        if (this.secretsKey is not null)
        {
            launch["COWORKD_SECRETS_KEY"] = this.secretsKey;
        }
        // These are the supervisor's control variables, so the child never sees them.
        launch.Remove("COWORKD_URL");
        launch.Remove("COWORKD_PATH");

        // The old child and API are dropped before the new start, so a failed launch leaves no API
        // bound to a dead port.
        this.process?.Dispose();
        this.api?.Dispose();
        this.api = null;
        ICoreProcess p = this.processHost.Start(new CoreStartInfo(binary, launch));
        this.process = p;

        string line;
        // The read itself cannot be cancelled. Killing the child on timeout or on caller
        // cancellation is what ends it, and a killed child yields no valid port.
        using (var watchdog = new CancellationTokenSource(this.options.HandshakeTimeout))
        using (watchdog.Token.Register(p.Kill))
        using (ct.Register(p.Kill))
        {
            line = await p.ReadLineAsync(CancellationToken.None).ConfigureAwait(false);
        }
        // A caller's cancellation surfaces as cancellation, not as a missing handshake.
        ct.ThrowIfCancellationRequested();

        if (ReadPort(line) is not int port)
        {
            p.Kill();
            try
            {
                using var bounded = new CancellationTokenSource(TimeSpan.FromSeconds(2));
                // This bounded wait gives the exit code a chance to be read. If the child has not
                // exited, the code reads as none.
                await p.WaitForExitAsync(bounded.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            this.process = null;
            int? code = p.HasExited ? p.ExitCode : null;
            p.Dispose();
            // Exit code 3 is reported as secrets_locked instead of the generic core-down error.
            if (code == 3)
            {
                throw new CoreException("secrets_locked", "coworkd cannot open secrets.json");
            }
            this.log.LogWarning("coworkd: no handshake (exit code {Code})", code?.ToString() ?? "none");
            throw CoreException.CoreDown("no handshake from coworkd");
        }

        if (this.quitting)
        {
            p.Kill();
            throw new OperationCanceledException("the app is quitting");
        }
        this.log.LogInformation("coworkd: started on port {Port}", port);

        // Loopback only, on the port the handshake reported.
        this.api = new CoreApi(new Uri($"http://127.0.0.1:{port}/"), token, log: this.log);
        return this.api;
    }

    /// <summary>Sets the bundled helper unless the operator already named one; a path that is not there reads as none set.</summary>
    private static void AddHelper(Dictionary<string, string> env, string key, string? bundled)
    {
        // An operator's value wins even when it is empty.
        if (env.ContainsKey(key) || bundled is null || !File.Exists(bundled))
        {
            return;
        }
        env[key] = bundled;
    }

    /// <summary>The one stdout line's port, or null where the line is not a valid port.</summary>
    private static int? ReadPort(string line)
    {
        if (string.IsNullOrWhiteSpace(line))
        {
            return null;
        }
        try
        {
            Handshake? h = JsonSerializer.Deserialize<Handshake>(line, WireJson.Default.Handshake);
            // Accepts ports 1 through 65535. Port 0 and anything out of range read as no
            // handshake.
            return h is null || h.Port is <= 0 or >= 65536 ? null : h.Port;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
