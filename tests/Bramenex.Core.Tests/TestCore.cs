using System.Collections;
using System.Text.Json;
using System.Text.Json.Nodes;
using Bramenex.Client.Core;
using Bramenex.Client.Platform;
using Bramenex.Client.State;
using Bramenex.Client.Wire;

namespace Bramenex.Core.Tests;

/// <summary>The stand-in core as the program starts it: CoreSupervisor on a data dir, and its records.</summary>
internal static class TestCore
{
    public static CoreSupervisor Supervisor(string dataDir, ICoreProcessHost? host = null)
    {
        var environment = Environment.GetEnvironmentVariables().Cast<DictionaryEntry>()
            .ToDictionary(e => (string)e.Key, e => (string)e.Value!);
        environment.Remove("COWORKD_URL");
        return new CoreSupervisor(new CoreOptions
        {
            Environment = environment,
            DataDir = dataDir,
            Binary = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "coworkd.exe" : "coworkd"),
        }, host ?? new ProcessCoreHost(), keyStore: null);
    }

    /// <summary>A state and its session on the stand-in core, not started yet.</summary>
    public static (AppState, CoreSession) Session(string dataDir, InlineUi ui, ICoreProcessHost? host = null)
    {
        var state = new AppState(ui);
        return (state, new CoreSession(Supervisor(dataDir, host), state, ui));
    }

    /// <summary>Writes the records the stand-in core starts with.</summary>
    public static void Seed(string dataDir, CoreState seeded) =>
        File.WriteAllText(Path.Combine(dataDir, "coworkd.json"), new JsonObject
        {
            ["state"] = JsonSerializer.SerializeToNode(seeded, WireJson.Default.CoreState),
            ["memory"] = JsonSerializer.SerializeToNode(new Memory { Max = 50, MaxLength = 500 }, WireJson.Default.Memory),
            ["secrets"] = new JsonObject(),
        }.ToJsonString());
}

/// <summary>Runs UI work at once, one piece at a time; the test reads the state under the same lock.</summary>
internal sealed class InlineUi : IUiDispatcher
{
    private readonly object gate = new();

    public bool CheckAccess() => true;
    public void Post(Action action) { lock (gate) action(); }
    public Task InvokeAsync(Action action) { lock (gate) action(); return Task.CompletedTask; }

    /// <summary>From here on the test's own steps and the view models' continuations take turns with the
    /// core's events, one at a time, as they do on the UI thread.</summary>
    public async Task Enter()
    {
        SynchronizationContext.SetSynchronizationContext(new Serial(gate));
        await Task.Yield();
    }

    private sealed class Serial(object gate) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => ThreadPool.QueueUserWorkItem(_ =>
        {
            var before = Current;
            SetSynchronizationContext(this);
            try { lock (gate) d(state); }
            finally { SetSynchronizationContext(before); }
        });
    }

    public async Task Until(Func<bool> done)
    {
        for (var left = TimeSpan.FromSeconds(20); left > TimeSpan.Zero; left -= TimeSpan.FromMilliseconds(50))
        {
            lock (gate) if (done()) return;
            await Task.Delay(50);
        }
        lock (gate) Assert.True(done(), "timed out");
    }
}

/// <summary>Answers confirmations from a queue and notes their titles.</summary>
internal sealed class Dialogs : IDialogs
{
    public readonly Queue<bool> Answers = new();
    public readonly List<string> Asked = [];

    public Task<bool> ConfirmAsync(Confirmation confirmation)
    {
        Asked.Add(confirmation.Title);
        return Task.FromResult(Answers.Dequeue());
    }

    public Task<string?> PromptAsync(string title, string label, string text, string confirmText) => Task.FromResult<string?>(null);
}

/// <summary>Notes what it opens; once told to, it opens the page too, as the person in the browser would.</summary>
internal sealed class Browser : IBrowser
{
    public readonly List<Uri> Opened = [];
    public bool Completes;

    public bool Open(Uri url)
    {
        Opened.Add(url);
        if (Completes) using (var http = new HttpClient()) http.GetStringAsync(url).GetAwaiter().GetResult();
        return true;
    }
}
