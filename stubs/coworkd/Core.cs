// A stand-in for the core (coworkd): the event stream, chat turns (a reply that quotes the message, write_file
// with approval, "Merk dir" into memory, "Frag <Konnektor>:" as a call of its tool, PDF attachments read with the
// PDF tool, cited transcript lines in a meeting's chat) and routines on their schedule.
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Channels;
using Bramenex.Client.Chats;
using Bramenex.Client.Routines;
using Bramenex.Client.Wire;

namespace Coworkd;

public sealed partial class Core(Store store)
{
    /// <summary>One lock for every record and every event, so events reach each stream in the order of the changes.</summary>
    public readonly object Gate = new();
    public Store Store => store;
    private readonly List<Channel<string>> streams = [];
    private readonly Dictionary<string, Turn> turns = [];

    private sealed class Turn
    {
        public readonly CancellationTokenSource Cts = new();
        public Message Reply = new();
        public TaskCompletionSource<(bool Allow, bool Always)>? Approval;
        public string CallId = "";
    }

    public static string NewId() => Guid.NewGuid().ToString("N")[..12];
    public static string Now() => DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);

    // ---- records and events ----

    /// <summary>Changes the records under the lock, writes them out and sends the new state.</summary>
    public T Do<T>(Func<Store, T> change)
    {
        lock (Gate)
        {
            var result = change(store);
            Changed();
            return result;
        }
    }

    public void Do(Action<Store> change) => Do(s => { change(s); return 0; });

    public T Read<T>(Func<Store, T> read)
    {
        lock (Gate) return read(store);
    }

    private void Changed()
    {
        store.Save();
        Emit("state", Wire.Text(store.State(withMessages: false)));
    }

    public void Emit(string type, string data)
    {
        lock (Gate)
        {
            foreach (var s in streams) s.Writer.TryWrite($"event: {type}\ndata: {data}\n\n");
        }
    }

    public void Emit<T>(string type, T data) => Emit(type, Wire.Text(data));

    public void EmitMemory() => Emit("memory", store.Memory);

    /// <summary>GET /events: the state at once, then the memory, then every event as it happens.</summary>
    public async Task Events(HttpContext http)
    {
        var ct = http.RequestAborted;
        var stream = Channel.CreateUnbounded<string>();
        lock (Gate)
        {
            stream.Writer.TryWrite($"event: state\ndata: {Wire.Text(store.State(withMessages: false))}\n\n");
            stream.Writer.TryWrite($"event: memory\ndata: {Wire.Text(store.Memory)}\n\n");
            streams.Add(stream);
        }
        http.Response.ContentType = "text/event-stream";
        http.Response.Headers.CacheControl = "no-cache";
        try
        {
            await foreach (var frame in stream.Reader.ReadAllAsync(ct))
            {
                await http.Response.WriteAsync(frame, ct);
                await http.Response.Body.FlushAsync(ct);
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            lock (Gate) streams.Remove(stream);
        }
    }

    public static int Find<T>(List<T> list, Func<T, bool> match, string what)
    {
        int i = list.FindIndex(x => match(x));
        return i >= 0 ? i : throw Wire.NotFound(what);
    }

    public Chat ChatOf(string id) => store.Chats[Find(store.Chats, c => c.Id == id, "Den Chat")];

    private void SetChat(string id, Func<Chat, Chat> change)
    {
        int i = store.Chats.FindIndex(c => c.Id == id);
        if (i >= 0) store.Chats[i] = change(store.Chats[i]) with { UpdatedAt = Now() };
    }

    /// <summary>A new chat for an agent, with the agent's choices.</summary>
    public Chat NewChat(string agentId, string? model = null, string? folder = null, string? effort = null)
    {
        var agent = store.Agents[Find(store.Agents, a => a.Id == agentId, "Den Agenten")];
        var chat = new Chat
        {
            Id = NewId(), AgentId = agent.Id, CreatedAt = Now(), UpdatedAt = Now(),
            Model = model ?? "", Folder = folder ?? "", Effort = effort ?? "",
            Auto = agent.Auto, Skills = agent.Skills, Connectors = agent.Connectors,
        };
        store.Chats.Add(chat);
        return chat;
    }

    // ---- turns ----

    private static readonly Regex WriteRequest = new(@"^\s*Schreibe\s+(?<name>[^\s:/\\]+)\s*:\s*(?<content>.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
    private static readonly Regex ConnectorRequest = new(@"^\s*Frag\s+(?<name>[^:]+?)\s*:\s*(?<ask>.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
    private static readonly Regex RememberRequest = new(@"^\s*Merk dir:?\s+(?<note>.+?)\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);

    /// <summary>A sent message: stored, sent back as a message event, then answered in a turn of its own.</summary>
    public void SendMessage(string chatId, string text, IReadOnlyList<string> attachments)
    {
        lock (Gate)
        {
            var chat = ChatOf(chatId);
            if (chat.Running) throw new Fail(409, "busy", "Der Chat arbeitet noch.");
            // A model named for the chat (its own, its agent's or the default) whose connection is gone.
            var agent = store.Agents.FirstOrDefault(a => a.Id == chat.AgentId);
            if (new[] { chat.Model, agent?.Model ?? "", store.DefaultModel }.Any(m => m.Length > 0)
                && ChatRules.ModelInUse(chat.Model, agent, store.DefaultModel, store.Connections).Length == 0)
                throw new Fail(409, "no_connection", "Das Modell dieses Chats gehört zu keiner Verbindung mehr.");
            foreach (var a in attachments.Where(a => !File.Exists(a)))
                throw new Fail(404, "not_found", $"{Path.GetFileName(a)} gibt es nicht.");
            var user = new Message
            {
                Id = NewId(), Role = MessageRole.User, Text = text, CreatedAt = Now(),
                Attachments = [.. attachments.Select(a => new Attachment { Name = Path.GetFileName(a), Path = a, Kind = "local" })],
            };
            // An untitled chat takes its title from the first message.
            string title = chat.Title.Length > 0 ? chat.Title : string.Join(' ', text.Split(default(char[]), StringSplitOptions.RemoveEmptyEntries).Take(6));
            SetChat(chatId, c => c with { Running = true, Title = title, Messages = [.. c.Messages, user] });
            Emit("message", new EventData.MessageData(chatId, user));
            var turn = new Turn();
            turns[chatId] = turn;
            Changed();
            _ = Task.Run(() => RunTurn(chatId, text, attachments, turn));
        }
    }

    public void Cancel(string chatId)
    {
        lock (Gate)
        {
            ChatOf(chatId);
            if (turns.TryGetValue(chatId, out var turn)) turn.Cts.Cancel();
        }
    }

    public void Approve(string chatId, string callId, bool allow, bool always)
    {
        lock (Gate)
        {
            ChatOf(chatId);
            if (!turns.TryGetValue(chatId, out var turn) || turn.CallId != callId || turn.Approval is null)
                throw new Fail(404, "not_found", "Dieser Schritt wartet auf nichts.");
            turn.Approval.TrySetResult((allow, always));
        }
    }

    private async Task RunTurn(string chatId, string text, IReadOnlyList<string> attachments, Turn turn)
    {
        var ct = turn.Cts.Token;
        var written = new StringBuilder();
        WireError? error = null;
        try
        {
            int words = text.Split(default(char[]), StringSplitOptions.RemoveEmptyEntries).Length;
            string thinking = $"Die Nachricht hat {words} Wörter" + (attachments.Count > 0 ? $" und {attachments.Count} Anhänge." : ".");
            lock (Gate)
            {
                turn.Reply = new Message { Id = NewId(), Role = MessageRole.Assistant, CreatedAt = Now(), Thinking = thinking };
                SetChat(chatId, c => c with { Messages = [.. c.Messages, turn.Reply] });
                Emit("message", new EventData.MessageData(chatId, turn.Reply with { Thinking = "" }));
                Emit("thinking", new EventData.TextData(chatId, turn.Reply.Id, thinking));
            }
            string answer = WriteRequest.Match(text) is { Success: true } w ? await WriteFile(chatId, w, turn, ct)
                : ConnectorRequest.Match(text) is { Success: true } c ? await CallConnector(chatId, c, turn, ct) ?? Answer(chatId, text, attachments)
                : RememberRequest.Match(text) is { Success: true } r && Read(s => s.Memory.Enabled) ? Remember(chatId, r.Groups["note"].Value, turn)
                : Answer(chatId, text, attachments);
            foreach (Match piece in Regex.Matches(answer, @"(\S+\s*){1,3}"))
            {
                await Task.Delay(30, ct);
                lock (Gate)
                {
                    written.Append(piece.Value);
                    Emit("delta", new EventData.TextData(chatId, turn.Reply.Id, piece.Value));
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Cancelled: what was written stays, a step still open is cancelled.
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            error = new WireError { Code = "forbidden", Message = e.Message };
        }
        catch (Fail f)
        {
            error = new WireError { Code = f.Code, Message = f.Message };
        }
        lock (Gate)
        {
            if (turns.GetValueOrDefault(chatId) == turn) turns.Remove(chatId);
            var calls = turn.Reply.ToolCalls.Select(c => c.Status is ToolCallStatus.Pending or ToolCallStatus.Running ? c with { Status = ToolCallStatus.Cancelled } : c);
            turn.Reply = turn.Reply with { Text = written.ToString(), ToolCalls = [.. calls] };
            SetChat(chatId, c => c with
            {
                Running = false, Waiting = false,
                Messages = [.. c.Messages.Select(m => m.Id == turn.Reply.Id ? turn.Reply : m)],
            });
            Emit("turn_end", new EventData.TurnEndData(chatId, error));
            Changed();
        }
    }

    /// <summary>Puts the reply's one step in place and sends the reply again.</summary>
    private void Step(string chatId, Turn turn, ToolCall call, bool waiting)
    {
        lock (Gate)
        {
            turn.Reply = turn.Reply with { ToolCalls = [call] };
            SetChat(chatId, c => c with
            {
                Waiting = waiting,
                Messages = [.. c.Messages.Select(m => m.Id == turn.Reply.Id ? turn.Reply : m)],
            });
            Emit("message", new EventData.MessageData(chatId, turn.Reply));
            Changed();
        }
    }

    /// <summary>"Schreibe name: text": a write_file step into the chat's folder, waiting for approval unless the chat runs on its own.</summary>
    private async Task<string> WriteFile(string chatId, Match request, Turn turn, CancellationToken ct)
    {
        string name = request.Groups["name"].Value, content = request.Groups["content"].Value;
        var (folder, auto) = Read(s =>
        {
            var chat = ChatOf(chatId);
            string agentFolder = s.Agents.FirstOrDefault(a => a.Id == chat.AgentId)?.Folder ?? "";
            return (chat.Folder.Length > 0 ? chat.Folder : agentFolder, chat.Auto);
        });
        if (folder.Length == 0) return $"Dieser Chat hat keinen Ordner. Wähl erst einen, dann schreibe ich {name} hinein.";
        string path = Path.Combine(folder, name);
        var call = new ToolCall
        {
            Id = NewId(), Name = "write_file", Path = path, Content = content, Exists = File.Exists(path),
            Arguments = JsonSerializer.Serialize(new Dictionary<string, string> { ["path"] = path, ["content"] = content }),
            Status = auto ? ToolCallStatus.Running : ToolCallStatus.Pending,
        };
        if (!auto)
        {
            lock (Gate) { turn.CallId = call.Id; turn.Approval = new(TaskCreationOptions.RunContinuationsAsynchronously); }
            Step(chatId, turn, call, waiting: true);
            var (allow, always) = await turn.Approval!.Task.WaitAsync(ct);
            if (always) Do(_ => SetChat(chatId, c => c with { Auto = true }));
            if (!allow)
            {
                Step(chatId, turn, call with { Status = ToolCallStatus.Denied }, waiting: false);
                return $"Gut, ich schreibe {name} nicht.";
            }
        }
        Directory.CreateDirectory(folder);
        await File.WriteAllTextAsync(path, content, ct);
        long size = new FileInfo(path).Length;
        Step(chatId, turn, call with { Status = ToolCallStatus.Done, Result = $"{size} Bytes" }, waiting: false);
        return $"Ich habe {name} in {folder} geschrieben ({size} Bytes).";
    }

    /// <summary>
    /// "Frag Kalender: …" with that connector on in the chat: a call of its tool named in the message (else its
    /// first), as the tool's permission says: allow runs, block is refused, ask waits for approval ("always"
    /// saves allow), none asks unless the chat runs on its own. Null when no connector has that name.
    /// </summary>
    private async Task<string?> CallConnector(string chatId, Match request, Turn turn, CancellationToken ct)
    {
        string name = request.Groups["name"].Value, ask = request.Groups["ask"].Value.Trim();
        var (connector, on, auto) = Read(s =>
        {
            var chat = ChatOf(chatId);
            var named = s.Connectors.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            return (named, named is not null && chat.Connectors.Contains(named.Id), chat.Auto);
        });
        if (connector is null) return null;
        if (!on) return $"{connector.Name} ist in diesem Chat nicht eingeschaltet.";
        if (connector.Tools.Count == 0) return $"{connector.Name} hat keine Werkzeuge.";
        var tool = connector.Tools.FirstOrDefault(t => ask.Contains(t.Name, StringComparison.OrdinalIgnoreCase)) ?? connector.Tools[0];
        string permission = connector.Blocked ? "block" : connector.Permissions.GetValueOrDefault(tool.Name, tool.DefaultPermission);
        string what = $"{connector.Name}: {tool.Name}";
        var call = new ToolCall
        {
            Id = NewId(), Name = tool.Name, ConnectorId = connector.Id, Status = ToolCallStatus.Running,
            Arguments = JsonSerializer.Serialize(new Dictionary<string, string> { ["anfrage"] = ask }),
        };
        if (permission == "block")
        {
            Step(chatId, turn, call with { Status = ToolCallStatus.Denied }, waiting: false);
            return $"{what} ist gesperrt, ich habe es nicht benutzt.";
        }
        if (connector.Error is { } error)
        {
            Step(chatId, turn, call with { Status = ToolCallStatus.Failed, Result = "Error: " + error.Message }, waiting: false);
            return $"{what} hat nicht geklappt: {error.Message}";
        }
        bool always = false;
        if (permission == "ask" || (permission != "allow" && !auto))
        {
            lock (Gate) { turn.CallId = call.Id; turn.Approval = new(TaskCreationOptions.RunContinuationsAsynchronously); }
            Step(chatId, turn, call with { Status = ToolCallStatus.Pending }, waiting: true);
            (bool allow, always) = await turn.Approval!.Task.WaitAsync(ct);
            if (always)
                Routes.Connector(this, connector.Id, c => c with { Permissions = new Dictionary<string, string>(c.Permissions) { [tool.Name] = "allow" } });
            if (!allow)
            {
                Step(chatId, turn, call with { Status = ToolCallStatus.Denied }, waiting: false);
                return $"Gut, ich benutze {what} nicht.";
            }
        }
        Step(chatId, turn, call with { Status = ToolCallStatus.Done, Result = $"{connector.Name} hat auf „{ask}“ geantwortet." }, waiting: false);
        return $"Ich habe {what} mit „{ask}“ benutzt." + (always ? $" {tool.Name} läuft ab jetzt ohne Nachfrage." : "");
    }

    /// <summary>"Merk dir …" with memory on: a note, shown as the turn's remember step.</summary>
    private string Remember(string chatId, string note, Turn turn)
    {
        lock (Gate)
        {
            AddNote(note);
            EmitMemory();
            Step(chatId, turn, new ToolCall { Id = NewId(), Name = "remember", Content = note, Status = ToolCallStatus.Done }, waiting: false);
        }
        return $"Ich habe mir gemerkt: {note}";
    }

    public MemoryEntry AddNote(string text)
    {
        var m = store.Memory;
        if (text.Trim().Length == 0) throw Wire.Invalid("Eine leere Notiz gibt es nicht.");
        if (text.Length > m.MaxLength) throw Wire.Invalid($"Eine Notiz hat höchstens {m.MaxLength} Zeichen.");
        if (m.Entries.Count >= m.Max) throw new Fail(409, "memory_full", $"Das Gedächtnis ist voll ({m.Max} Notizen).");
        var entry = new MemoryEntry { Id = NewId(), Text = text.Trim(), CreatedAt = Now() };
        store.Memory = m with { Entries = [.. m.Entries, entry] };
        return entry;
    }

    /// <summary>The reply: the message quoted, each attachment named with its size; in a meeting's chat the transcript lines it touches, cited as [n].</summary>
    private string Answer(string chatId, string text, IReadOnlyList<string> attachments)
    {
        var sb = new StringBuilder($"Du hast geschrieben: „{text.Trim()}“.");
        string? pdfTool = Environment.GetEnvironmentVariable("COWORKD_PDF_TOOL") is { Length: > 0 } t ? t : null;
        foreach (var a in attachments)
            sb.Append(!File.Exists(a) ? $" Anhang {Path.GetFileName(a)} ist nicht mehr da."
                : pdfTool is not null && a.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? ReadPdf(pdfTool, a)
                : $" Anhang {Path.GetFileName(a)}: {new FileInfo(a).Length} Bytes.");
        var meeting = Read(s => s.Meetings.FirstOrDefault(m => m.Id == ChatOf(chatId).MeetingId));
        if (meeting is not null)
        {
            var words = text.Split(default(char[]), StringSplitOptions.RemoveEmptyEntries).Where(w => w.Length > 3).Select(w => w.Trim('?', '!', '.', ','));
            var hits = meeting.Transcript.Where(seg => words.Any(w => seg.Text.Contains(w, StringComparison.OrdinalIgnoreCase))).Take(3).ToList();
            if (hits.Count == 0) hits = [.. meeting.Transcript.Take(2)];
            sb.Append(hits.Count == 0 ? " Das Transkript ist noch leer." : " Im Transkript: " + string.Join(" ", hits.Select(h => $"„{h.Text}“ [{h.N}]")));
        }
        return sb.ToString();
    }

    /// <summary>
    /// A PDF read with the PDF tool as it is made to be used: the document on stdin, {"pages":N} and then one
    /// {"text":…} line per page on stdout; exit 1 unreadable, 2 password needed. Named with its page count and the
    /// start of its text, or with why it can't be read.
    /// </summary>
    private static string ReadPdf(string tool, string path)
    {
        string name = Path.GetFileName(path);
        // Built outside Windows the tool may be handed over as its .dll, which dotnet runs.
        var start = tool.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? new ProcessStartInfo("dotnet") { ArgumentList = { tool } } : new ProcessStartInfo(tool);
        start.RedirectStandardInput = start.RedirectStandardOutput = true;
        try
        {
            using var p = System.Diagnostics.Process.Start(start)!;
            var output = p.StandardOutput.ReadToEndAsync();
            try
            {
                using (var pdf = File.OpenRead(path)) pdf.CopyTo(p.StandardInput.BaseStream);
                p.StandardInput.Close();
            }
            catch (IOException)
            {
                // The tool stopped reading (too large): its exit code says why.
            }
            if (!p.WaitForExit(60_000))
            {
                p.Kill(entireProcessTree: true);
                return $" Anhang {name}: Das Lesen hat zu lange gedauert.";
            }
            var lines = output.Result.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => JsonNode.Parse(l)!).ToList();
            if (p.ExitCode == 2) return $" Anhang {name} ist mit einem Passwort geschützt, ich kann ihn nicht lesen.";
            if (p.ExitCode != 0 || lines.Count == 0)
            {
                var head = new byte[8];
                using (var pdf = File.OpenRead(path)) head = head[..pdf.ReadAtLeast(head, head.Length, throwOnEndOfStream: false)];
                return FileRules.FitsKind(path, head)
                    ? $" Anhang {name} lässt sich nicht lesen: Das PDF ist beschädigt, zu groß oder hat keine Seiten."
                    : $" Anhang {name} lässt sich nicht lesen: Das ist kein PDF.";
            }
            int pages = (int?)lines[0]["pages"] ?? 0;
            string text = Regex.Replace(string.Join(" ", lines.Skip(1).Select(l => (string?)l["text"] ?? "")), @"\s+", " ").Trim();
            string beginning = text.Length == 0 ? "ohne Text" : $"der Text beginnt mit „{(text.Length > 120 ? text[..120] + " …" : text)}“";
            return $" Anhang {name}: {pages} {(pages == 1 ? "Seite" : "Seiten")}, {beginning}.";
        }
        catch (Exception e) when (e is System.ComponentModel.Win32Exception or JsonException or InvalidOperationException)
        {
            return $" Anhang {name}: Das PDF-Werkzeug " + (e is System.ComponentModel.Win32Exception ? "lässt sich nicht starten." : "hat unverständlich geantwortet.");
        }
    }

    // ---- routines ----

    /// <summary>Runs a routine now: a chat for its agent with its prompt, recorded as a run.</summary>
    public string RunRoutine(string id)
    {
        lock (Gate)
        {
            int i = Find(store.Routines, r => r.Id == id, "Die Routine");
            var routine = store.Routines[i];
            var chat = NewChat(routine.AgentId);
            int c = store.Chats.FindIndex(x => x.Id == chat.Id);
            store.Chats[c] = chat with { RoutineId = routine.Id, Title = routine.Name };
            store.Routines[i] = routine with { LastRunAt = Now(), LastChatId = chat.Id, NextRunAt = NextRun(routine.Schedule, DateTime.Now) };
            SendMessage(chat.Id, routine.Prompt, []);
            return chat.Id;
        }
    }

    /// <summary>The next run after <paramref name="after"/> (local time), as UTC ISO-8601.</summary>
    public static string NextRun(Schedule s, DateTime after)
    {
        var (hour, minute) = RoutineRules.HourMinute(s.Time);
        DateTime next;
        if (s.Kind == RoutineRules.Hourly)
        {
            next = after.Date.AddHours(after.Hour).AddMinutes(minute);
            if (next <= after) next = next.AddHours(1);
        }
        else
        {
            next = after.Date.AddHours(hour).AddMinutes(minute);
            if (s.Kind == RoutineRules.Weekly)
                next = next.AddDays(((s.Weekday % 7) - (int)next.DayOfWeek + 7) % 7);
            if (next <= after) next = next.AddDays(s.Kind == RoutineRules.Weekly ? 7 : 1);
        }
        return next.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
    }

    /// <summary>Runs due routines while the stand-in runs.</summary>
    public void StartSchedule(CancellationToken ct) => _ = Task.Run(async () =>
    {
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(15));
        while (await timer.WaitForNextTickAsync(ct).ConfigureAwait(false))
        {
            var due = Read(s => s.Routines.Where(r => r.Enabled && DateTime.TryParse(r.NextRunAt, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var at) && at <= DateTime.UtcNow).Select(r => r.Id).ToList());
            foreach (var id in due)
            {
                try { RunRoutine(id); }
                catch (Fail) { }
            }
        }
    }, ct);
}
