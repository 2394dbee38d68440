using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Bramenex.Client.Core;

/// <summary>
/// One app per user session. Mutex + named pipe: the first process wins and later ones hand
/// it a "show" request, then exit. The mutex is only the atomic claim; the pipe is the connection.
/// </summary>
public sealed class SingleInstance : IDisposable
{
    private const string ShowCommand = "show";

    private readonly Mutex mutex;
    private readonly string pipeName;
    private readonly ILogger log;
    private Task? listening;
    private readonly CancellationTokenSource stop = new();

    private SingleInstance(Mutex mutex, string pipeName, ILogger log)
    {
        this.mutex = mutex;
        this.pipeName = pipeName;
        this.log = log;
    }

    /// <summary>Null when another instance already owns this session (its request was delivered).</summary>
    public static SingleInstance? TryAcquire(string name, string user, ILogger? log = null,
        NamedWaitHandleOptions? scope = null)
    {
        var pipe = PipeName(name, user);
        // Requested as initially owned; created is false when the name already existed, and then
        // no ownership was granted.
        var mutex = scope is { } o ? new Mutex(true, name, o, out var created) : new Mutex(true, name, out created);
        if (!created)
        {
            bool owned;
            // Zero timeout tests the claim without waiting. An abandoned mutex's wait still grants
            // ownership, so this process takes over.
            try { owned = mutex.WaitOne(0); }
            catch (AbandonedMutexException) { owned = true; }
            if (!owned)
            {
                mutex.Dispose();
                SendShow(pipe, log ?? NullLogger.Instance);
                return null;
            }
        }
        return new SingleInstance(mutex, pipe, log ?? NullLogger.Instance);
    }

    /// <summary>The pipe identity: the mutex name's last segment plus a user hash.</summary>
    public static string PipeName(string name, string user)
    {
        var tail = name.Contains('\\') ? name[(name.LastIndexOf('\\') + 1)..] : name;
        // Keeps the first 16 hex chars (8 bytes) of the hash. "Local\Bramenex" gives "Bramenex.<16
        // hex>".
        var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(user)))[..16];
        return $"{tail}.{hash}";
    }

    /// <summary>Starts listening for "show" requests; later calls do nothing.</summary>
    public void Listen(Action show)
    {
        if (listening is not null) return;
        listening = Task.Run(() => ListenAsync(show, stop.Token));
    }

    private async Task ListenAsync(Action show, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            try
            {
                // One server instance, recreated for each connection.
                var server = new NamedPipeServerStream(pipeName, PipeDirection.In, 1,
                    PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
                await using (server.ConfigureAwait(false))
                {
                    await server.WaitForConnectionAsync(ct).ConfigureAwait(false);
                    using var reader = new StreamReader(server, Encoding.UTF8);
                    // Only an exact "show" line acts; ReadLine strips the newline SendShow
                    // appends.
                    if (await reader.ReadLineAsync(ct).ConfigureAwait(false) == ShowCommand) show();
                }
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested) { break; }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                log.LogWarning("single instance: pipe failed ({Type})", ex.GetType().Name);
                // The pause keeps a pipe that fails at once from spinning the loop.
                try { await Task.Delay(TimeSpan.FromSeconds(1), ct).ConfigureAwait(false); }
                catch (OperationCanceledException) { break; }
            }
        }
    }

    private static void SendShow(string pipe, ILogger log)
    {
        try
        {
            using var client = new NamedPipeClientStream(".", pipe, PipeDirection.Out,
                PipeOptions.CurrentUserOnly);
            client.Connect(TimeSpan.FromSeconds(3));
            client.Write(Encoding.UTF8.GetBytes(ShowCommand + "\n"));
            client.Flush();
        }
        catch (Exception ex) when (ex is IOException or TimeoutException or UnauthorizedAccessException)
        {
            // A wedged owner must not strand the new process: it exits anyway.
            log.LogWarning("single instance: could not reach the running instance ({Type})", ex.GetType().Name);
        }
    }

    public void Dispose()
    {
        // Cancel first so a pending connection wait ends; the join is bounded so a blocking show
        // callback cannot hang disposal.
        stop.Cancel();
        try { listening?.Wait(TimeSpan.FromSeconds(2)); } catch (AggregateException) { }
        // ReleaseMutex throws when the calling thread does not own the mutex; the handle is
        // disposed regardless.
        try { mutex.ReleaseMutex(); } catch (System.ApplicationException) { }
        mutex.Dispose();
        stop.Dispose();
    }
}
