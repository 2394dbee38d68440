using System.Globalization;
using System.Text;
using System.Text.Json;
using Bramenex.Client.Wire;

namespace Bramenex.Client.Chats;

/// <summary>
/// The chat window's small decisions — which chat lands on ⌘N while the newest one
/// is still blank, and what a chat in the sidebar is called — kept beside the views that
/// ask them.
/// </summary>
public static class ChatRules
{
    /// <summary>
    /// Formats with the German culture below, whatever the machine's language is. The static
    /// initializer runs before the first call, so declaring German further down is fine.
    /// </summary>
    private static string F(string format, params object[] args) =>
        string.Format(German, format, args);

    /// <summary>
    /// The chat a new-chat press lands on instead of another empty one — the newest
    /// untitled chat of this agent that has not been started yet. <c>null</c> while all
    /// of them have run, so the next press opens a fresh one. Chats arrive newest-first.
    /// </summary>
    public static Chat? UnusedChat(IEnumerable<Chat> chats, string agentId) =>
        chats.FirstOrDefault(c => c.AgentId == agentId && c.Title.Length == 0
            && c.RoutineId.Length == 0 && !c.IsMeetingChat && !c.Running && !c.Archived);

    /// <summary>The first message, the way the sidebar names a chat — or its placeholder.</summary>
    public static string Title(Chat? chat) =>
        chat is { Title.Length: > 0 } ? chat.Title : Texts.Nav_NewChat;

    /// <summary>
    /// One turn as the rows it shows: its wire messages merged and ordered into the turn,
    /// placed so that exactly one thing is open at a time — the thinking while it streams,
    /// else progress, else the reply.
    /// </summary>
    public static IReadOnlyList<TranscriptRow> Rows(IEnumerable<Outline> messages, bool running = false)
    {
        // Rows built so far, in display order.
        var rows = new List<TranscriptRow>();
        // The current run of thinking and tool steps that is not yet placed as a row.
        var open = new List<StepRef>();
        // Ids of messages that wrote files during this turn. Folded in one Files row when the turn
        // ends.
        var wrote = new List<string>();

        void Close()
        {
            // A copy, because the list is cleared next. Handing over open itself would leave the
            // row empty.
            if (open.Count > 0) rows.Add(new TranscriptRow.Steps(open.ToList()));
            open.Clear();
        }

        void EndTurn()
        {
            Close();
            // Folded below the turn's last reply, before the next question.
            if (wrote.Count > 0) rows.Add(new TranscriptRow.Files(wrote.ToList()));
            // The Files row got a copy, so clearing here cannot empty it.
            wrote.Clear();
        }

        foreach (Outline message in messages)
        {
            switch (message.Role)
            {
                case MessageRole.User:
                    // A new question closes the previous turn, so its steps and files sit above
                    // the question. Before the first question nothing is open, so nothing is
                    // added.
                    EndTurn();
                    rows.Add(new TranscriptRow.User(message.Id));
                    break;
                case MessageRole.Assistant:
                    // Thinking goes in before the text check, so a message with both shows its
                    // thinking above its own text.
                    if (message.Thinking) open.Add(new StepRef(message.Id, StepPart.Thinking));
                    if (message.Text)
                    {
                        // Each spoken passage ends its run: what was thought or done produced
                        // this answer, so it sits above it in the order it happened.
                        Close();
                        rows.Add(new TranscriptRow.Text(message.Id));
                    }
                    // Tools come after the text, so this message's tool steps start the next run
                    // and show below the passage. For example, Thinking+Text+Tools gives
                    // Steps[thinking], Text, and then the tools are open.
                    if (message.Tools) open.Add(new StepRef(message.Id, StepPart.Tools));
                    // What was written is folded below the turn's last reply.
                    if (message.Wrote) wrote.Add(message.Id);
                    break;
            }
        }

        // While the turn runs, the open run is still placed, but files are held back until the
        // turn ends so they land below its final reply. Roles other than User and Assistant add no
        // row at all.
        if (running) Close();
        else EndTurn();
        return rows;
    }

    /// <summary>True if nothing in <paramref name="s"/> is anything but blank — whitespace or the zero-width
    /// characters a model (or a stray ⇧↩) leaves behind. A message that is only that is not one.</summary>
    // \uFEFF is a BOM that crept in through a pasted "\uFEFFтест" — otherwise one lone invisible
    // character posts, and the bubble (which trims the same way) shows a blank message.
    public static bool Blank(string s) => s.All(c =>
        char.IsWhiteSpace(c) || c is '\u200B' or '\u200C' or '\u200D' or '\uFEFF');

    /// <summary>A local remember/forget step — recorded like any other action, just never through the bridge.</summary>
    public static bool IsMemoryCall(ToolCall c) => !c.IsConnector && c.Name is "remember" or "forget";

    /// <summary>A local web step — no subfolder, no pipe to the start: it belongs to no file.</summary>
    public static bool IsWebCall(ToolCall c) => !c.IsConnector && c.Name is "web_search" or "web_fetch";

    /// <summary>
    /// The site behind an address, dressed for a button — <c>https://www.bild.de/amp/?utm=x</c>
    /// becomes <c>bild.de</c>. An address that does not parse is shown as it is.
    /// </summary>
    public static string WebSite(string address) =>
        Uri.TryCreate(address, UriKind.Absolute, out Uri? uri) && uri.Host.Length > 0
            ? (uri.Host.StartsWith("www.", StringComparison.Ordinal) ? uri.Host[4..] : uri.Host)
            : address;

    /// <summary>A remember/forget step that went through — the subfolder shows only that moment's own body, so only here.</summary>
    public static bool IsMemoryLine(ToolCall c) => IsMemoryCall(c) && c.Status == ToolCallStatus.Done;

    /// <summary>
    /// A memory step as its own report line — there is no subfolder opener under it, so the step doubles as
    /// the memory's openable event. <paramref name="memory"/> is the live memory (may be null before it loads):
    /// a remembered step whose entry is no longer in it was forgotten later, and a forgotten step whose entry is
    /// back in it was remembered again.
    /// </summary>
    public static MemoryLine MemoryLineOf(ToolCall c, Wire.Memory? memory)
    {
        // Matched by exact text. With duplicates the first entry wins. While the memory has not
        // loaded there is no entry, so a remember reads as saved and a forget as forgotten.
        MemoryEntry? entry = memory?.Entries.FirstOrDefault(e => e.Text == c.Content);
        // A remember counts as saved when the memory is unknown, or when its text is still in the
        // memory.
        if (c.Name == "remember" && (memory is null || entry is not null))
            return new MemoryLine(F(ChatTexts.Memory_Saved, c.Content), false, entry is not null, entry?.Id);
        if (c.Name == "remember")
            return new MemoryLine(F(ChatTexts.Memory_Gone, c.Content), true, false, null);
        // A forget whose text is absent stayed forgotten. If its text is present, it was
        // remembered again (the line below).
        if (entry is null)
            return new MemoryLine(F(ChatTexts.Memory_Forgotten, c.Content), false, memory?.Enabled ?? false, null);
        return new MemoryLine(F(ChatTexts.Memory_Back, c.Content), true, false, null);
    }

    /// <summary>
    /// Id of the memory step that opens the window when pressed — the last remember in the conversation,
    /// so it sits at the head of the list. Null while nothing is remembered yet.
    /// </summary>
    public static string? IntroCall(IEnumerable<MessageItem> messages) =>
        messages.SelectMany(m => m.ToolCalls).Where(c => IsMemoryLine(c) && c.Name == "remember").LastOrDefault()?.Id;

    /// <summary>
    /// Connectors the chat's model and effort imply but are signed out or expired — what
    /// the chat's attention badge points at, so that picking a reasoning level sends you
    /// to log in rather than failing at the next question.
    /// </summary>
    public static IReadOnlyList<Connector> ConnectorsToSignIn(
        IEnumerable<string> inUse, IEnumerable<Connector> connectors) =>
        [.. connectors.Where(c => !c.Blocked && c.Error is { } error && (error.Code == "signed_out" || c.SignIn is "needed" or "waiting")
            && inUse.Contains(c.Id))];

    /// <summary>A connector's printable name — a generic word while the definition is not here yet.</summary>
    public static string ConnectorName(string id, IEnumerable<Connector> connectors) =>
        connectors.FirstOrDefault(c => c.Id == id)?.Name ?? ChatTexts.Step_Connector;

    /// <summary>The last path part — <c>cat.png</c> of <c>pics/cat.png</c>, <c>pics</c> of <c>folder/pics/</c>.</summary>
    public static string FileName(string path)
    {
        // Trailing separators go first, so a folder path ends in its own name. Both / and \ count.
        // An empty path or one made only of separators gives "".
        string trimmed = path.TrimEnd('/', '\\');
        int i = trimmed.LastIndexOfAny(['/', '\\']);
        return i < 0 ? trimmed : trimmed[(i + 1)..];
    }

    /// <summary>
    /// The path above the last part — <c>pics/cat.png</c>'s folder, empty for anything at the top,
    /// so two paths have the same folder exactly when they agree up to their name.
    /// </summary>
    public static string Folder(string path)
    {
        string trimmed = path.TrimEnd('/', '\\');
        int i = trimmed.LastIndexOfAny(['/', '\\']);
        // i == 0 means the only separator is the leading one. The root itself is kept ("/cat.png"
        // gives "/"), so "/a" and "a" have different folders. With no separator the folder is "".
        return i > 0 ? trimmed[..i] : i == 0 ? trimmed[..1] : "";
    }

    /// <summary>A move that keeps its folder and changes only the name — the rename the assistant did.</summary>
    public static bool IsRename(ToolCall c) => Folder(c.Path) == Folder(c.To);

    /// <summary>The step that put something there or took it away — the one that needs a <c>Check</c>.</summary>
    public static bool ChangesFiles(ToolCall c) => !c.IsConnector && c.Name is "write_file" or "delete_file" or "move_file";

    /// <summary>
    /// How a step reads spoken — present ("testfile wird erstellt"), past ("testfile erstellt"), plain
    /// ("testfile erstellen"). What <see cref="Label"/> embeds into each state's sentence, for assistive
    /// tech and for the plain row. A connector step is named by its connector and tool.
    /// </summary>
    public static StepVerbs Verbs(ToolCall c, IEnumerable<Connector> connectors)
    {
        // Checked first, so a connector tool called "remember" or "read_file" is never worded as a
        // local step.
        if (c.IsConnector)
        {
            string what = ConnectorName(c.ConnectorId, connectors) + ": " + c.Name;
            return new StepVerbs(what + " …", what, what);
        }
        if (IsMemoryCall(c))
            return c.Name == "remember"
                ? new StepVerbs(ChatTexts.Step_RememberNow, F(ChatTexts.Memory_Saved, c.Content), ChatTexts.Step_RememberPlain)
                : new StepVerbs(ChatTexts.Step_ForgetNow, F(ChatTexts.Memory_Forgotten, c.Content), ChatTexts.Step_ForgetPlain);
        // A skill takes no path — the line names what was read, so it must come before the
        // path-based verbs below, which would leave it without a name at all.
        if (c is { Name: "use_skill", Content.Length: > 0 })
            return new StepVerbs(
                F(ChatTexts.Step_SkillNow, c.Content),
                F(ChatTexts.Step_SkillDone, c.Content),
                F(ChatTexts.Step_SkillPlain, c.Content));
        // The generic words, for a step whose wording would otherwise have no name in it.
        var fallback = new StepVerbs(ChatTexts.Step_ToolNow, ChatTexts.Step_ToolDone, ChatTexts.Step_ToolPlain);
        if (IsWebCall(c))
        {
            // A web step without a query or address gets the generic words.
            if (c.Content.Length == 0) return fallback;
            if (c.Name == "web_search")
                return new StepVerbs(
                    F(ChatTexts.Step_SearchNow, c.Content),
                    F(ChatTexts.Step_SearchDone, c.Content),
                    F(ChatTexts.Step_SearchPlain, c.Content));
            // A fetched page is named by its site only, not by its full address.
            string site = WebSite(c.Content);
            return new StepVerbs(
                F(ChatTexts.Step_ReadNow, site),
                F(ChatTexts.Step_ReadDone, site),
                F(ChatTexts.Step_ReadPlain, site));
        }
        string from = FileName(c.Path);
        // An empty path, or one made only of separators, leaves no name to put in the sentence.
        if (from.Length == 0) return fallback;
        switch (c.Name)
        {
            case "list_files":
                return new StepVerbs(
                    F(ChatTexts.Step_ListNow, from),
                    F(ChatTexts.Step_ListDone, from),
                    F(ChatTexts.Step_ListPlain, from));
            case "read_file":
                return new StepVerbs(
                    F(ChatTexts.Step_ReadNow, from),
                    F(ChatTexts.Step_ReadDone, from),
                    F(ChatTexts.Step_ReadPlain, from));
            // The guarded case must stay above the plain write_file case, or overwrites would read
            // as new files.
            case "write_file" when c.Exists:
                return new StepVerbs(
                    F(ChatTexts.Step_OverwriteNow, from),
                    F(ChatTexts.Step_OverwriteDone, from),
                    F(ChatTexts.Step_OverwritePlain, from));
            case "write_file":
                return new StepVerbs(
                    F(ChatTexts.Step_WriteNow, from),
                    F(ChatTexts.Step_WriteDone, from),
                    F(ChatTexts.Step_WritePlain, from));
            case "delete_file":
                return new StepVerbs(
                    F(ChatTexts.Step_DeleteNow, from),
                    F(ChatTexts.Step_DeleteDone, from),
                    F(ChatTexts.Step_DeletePlain, from));
            // A move without a target falls through to the generic words.
            case "move_file" when c.To.Length > 0:
                // The name the file has after the move.
                string onTo = FileName(c.To);
                if (IsRename(c))
                    // The name is all that changed — "umbenannt", not "verschoben": the folder
                    // stays where the file was, and the sentence is shorter than the same move.
                    return new StepVerbs(
                        F(ChatTexts.Step_RenameNow, from),
                        F(ChatTexts.Step_RenameDone, from, onTo),
                        F(ChatTexts.Step_RenamePlain, from, onTo));
                // The folder the file lands in, familiar by name — "Downloads", not ".rennevel/trash/…".
                string toFolder = FileName(Folder(c.To));
                // Example: "a.txt" moved to "old/a.txt" gives a.txt with "old". "a.txt" moved to
                // "old/b.txt" gives a, b and "old".
                if (onTo == from)
                    // A move into another folder under the same name.
                    return new StepVerbs(
                        F(ChatTexts.Step_MoveNow, from),
                        F(ChatTexts.Step_MoveDone, from, toFolder),
                        F(ChatTexts.Step_MovePlain, from, toFolder));
                return new StepVerbs(
                    F(ChatTexts.Step_MoveNow, from),
                    F(ChatTexts.Step_MoveAsDone, from, onTo, toFolder),
                    F(ChatTexts.Step_MoveAsPlain, from, onTo, toFolder));
            default:
                return fallback;
        }
    }

    /// <summary>
    /// Ids of the running steps that wait behind an earlier one still running or waiting for a decision —
    /// the ones that come next, not the one at work.
    /// </summary>
    public static IReadOnlySet<string> Queued(IReadOnlyList<ToolCall> steps)
    {
        // Only the first running or pending step is at work. Later Running steps are queued, later
        // Pending ones are not. Example: [Done, Pending, Running, Running] queues both Running
        // steps.
        int first = steps.ToList().FindIndex(c => c.Status is ToolCallStatus.Running or ToolCallStatus.Pending);
        return first < 0
            ? new HashSet<string>()
            : steps.Skip(first + 1).Where(c => c.Status == ToolCallStatus.Running).Select(c => c.Id).ToHashSet();
    }

    /// <summary>Whether a step is doing its work right now — running, not queued, and a file change only once it was allowed.</summary>
    public static bool AtWork(ToolCall c, bool queued = false) =>
        c.Status == ToolCallStatus.Running && !queued && (!ChangesFiles(c) || c.Check?.Allowed == true);

    /// <summary>What the running step is doing — the one the chat keeps visible while answering.</summary>
    public static string? LiveLabel(IReadOnlyList<ToolCall> steps, IEnumerable<Connector> connectors)
    {
        // A permission the user owes is what keeps the turn going — naming it beats saying
        // "working on it" while the agent waits on a decision.
        if (steps.Any(c => c.Status == ToolCallStatus.Pending))
            return ChatTexts.Steps_WaitingForYou;
        // The first running step is labelled as not queued, even if others run after it.
        ToolCall? running = steps.FirstOrDefault(c => c.Status == ToolCallStatus.Running);
        // No step running: the agent is thinking.
        return running is null ? ChatTexts.Working_Thinking : Label(running, connectors);
    }

    /// <summary>
    /// Short names for several steps together — what a chat's log collapses to when it no
    /// longer applies to the question, and so never had decent words of its own.
    /// </summary>
    public static string Summary(IReadOnlyList<ToolCall> steps, IReadOnlyList<Connector> connectors, bool routine = false)
    {
        // The "checked" suffix is added when any step was allowed, whatever the words say.
        string worded = SummaryWords(steps, connectors, routine);
        return steps.Any(c => c.Check?.Allowed == true) ? worded + " · " + ChatTexts.Step_Checked : worded;
    }

    private static string SummaryWords(IReadOnlyList<ToolCall> steps, IReadOnlyList<Connector> connectors, bool routine)
    {
        // A run with no tool steps reads as thought.
        if (steps.Count == 0) return ChatTexts.Steps_Thought;
        ToolCall shown = steps[^1];
        // A single step keeps its own label, and its routine wording.
        if (steps.Count == 1) return Label(shown, connectors, routine: routine);

        // One verb for the whole run, only once every step is done — a run still going
        // is already a claim ("6 Dateien geschrieben" while step five is running is a lie).
        int count = steps.Count;
        // Built-in steps carry an empty connector id, so {""} means every step was built in.
        HashSet<string> names = steps.Select(c => c.ConnectorId).ToHashSet();
        HashSet<string> tools = steps.Select(c => c.Name).ToHashSet();
        // One word for what was read or done, when every step did the same one — counted by
        // the different things touched, so a move of the same file twice is one file.
        if (steps.All(c => c.Status == ToolCallStatus.Done))
        {
            // Only an all-built-in run of one tool gets a counted verb. A mixed built-in run skips
            // the connector branch below and gets the generic count line.
            if (names.SetEquals([""]) && tools.Count == 1)
            {
                // Web steps have no path, so their query or address stands in. Example: reads of
                // a.txt, b.txt, a.txt count 2.
                int distinct = steps.Select(c => c.Path.Length == 0 ? c.Content : c.Path).Distinct().Count();
                if (distinct == 1) return Label(shown, connectors);
                // folders compares with the count of all steps, so "folders == count" means every
                // move moved a folder.
                int folders = steps.Count(c => c.Dir);
                bool renames = steps.All(IsRename);
                string? key = tools.First() switch
                {
                    "list_files" => ChatTexts.Steps_Folders,
                    "read_file" => ChatTexts.Steps_Read,
                    "web_search" => ChatTexts.Steps_Searched,
                    "web_fetch" => ChatTexts.Steps_Pages,
                    "write_file" => ChatTexts.Steps_Written,
                    "delete_file" => ChatTexts.Steps_Deleted,
                    "move_file" when folders == count => renames ? ChatTexts.Steps_FoldersRenamed : ChatTexts.Steps_FoldersMoved,
                    "move_file" when folders > 0 => renames ? ChatTexts.Steps_BothRenamed : ChatTexts.Steps_BothMoved,
                    // A rename is a move inside one folder, so a run that only renames reads as renamed.
                    "move_file" => renames ? ChatTexts.Steps_FilesRenamed : ChatTexts.Steps_FilesMoved,
                    _ => null,
                };
                // A tool with no counted wording (such as a skill or memory step) falls to the
                // generic count line.
                if (key is not null) return F(key, distinct);
            }
            // All from one connector (the built-in tools count as none at all) — named once.
            else if (names.Count == 1 && !names.Contains(""))
                return F(ChatTexts.Steps_Connector, ConnectorName(shown.ConnectorId, connectors), count);
        }
        // What the log shows last: a file change when the run made one — the step that put
        // something there or took it away — otherwise the last step that did anything at all.
        ToolCall[] done = [.. steps.Where(c => c.Status == ToolCallStatus.Done)];
        // If nothing is done yet, the last step is labelled in whatever state it is in.
        ToolCall? last = done.LastOrDefault(ChangesFiles) ?? done.LastOrDefault() ?? shown;
        var sb = new StringBuilder(F(ChatTexts.Steps_Count, Label(last, connectors, routine: routine), count));
        int failed = steps.Count(c => c.Status == ToolCallStatus.Failed);
        int denied = steps.Count(c => c.Status == ToolCallStatus.Denied);
        // A single failure gets its own wording, with no number.
        if (failed == 1) sb.Append(" · ").Append(ChatTexts.Steps_OneFailed);
        if (failed > 1) sb.Append(" · ").Append(F(ChatTexts.Steps_Failed, failed));
        // Routines say "not allowed" rather than "denied", the same as Label does.
        if (denied > 0) sb.Append(" · ").Append(F(routine ? ChatTexts.Steps_NotAllowed : ChatTexts.Steps_Denied, denied));
        // Cancelled is noted once, without a count.
        if (steps.Any(c => c.Status == ToolCallStatus.Cancelled)) sb.Append(" · ").Append(ChatTexts.Steps_Cancelled);
        return sb.ToString();
    }

    /// <summary>
    /// A JSON text indented two spaces per level for reading; anything that does not parse
    /// is returned as it is.
    /// </summary>
    public static string PrettyJson(string json)
    {
        // Parsing only decides whether the text is JSON. The document is dropped right away, and
        // the original characters are reformatted below. Text with comments or trailing commas
        // does not parse and comes back unchanged.
        try
        {
            using JsonDocument doc = JsonDocument.Parse(json);
        }
        catch (JsonException)
        {
            // Not JSON — shown as it is.
            return json;
        }

        var output = new StringBuilder();
        int indent = 0;

        // Always "\n", never the platform's newline.
        void NewLine() => output.Append('\n').Append(' ', indent * 2);

        // escaped marks that the previous string character was a backslash, so the quote in \"
        // does not end the string.
        bool inString = false, escaped = false;
        char last = '\0';
        for (int i = 0; i < json.Length; i++)
        {
            char c = json[i];
            char previous = last;
            // last is the previous character that is not whitespace outside a string. The closer
            // check uses it to spot an empty container.
            if (!(char.IsWhiteSpace(c) && !inString)) last = c;
            if (inString)
            {
                output.Append(c);
                // The character after a backslash never ends the string.
                if (escaped) escaped = false;
                else if (c == '\\') escaped = true;
                else if (c == '"') inString = false;
                continue;
            }
            switch (c)
            {
                case '"': inString = true; output.Append(c); break;
                case '[': case '{':
                    {
                        output.Append(c);
                        // Looks ahead to the next non-whitespace character. '\0' at the end of the
                        // text.
                        char closer = json.Skip(i + 1).FirstOrDefault(c => !char.IsWhiteSpace(c));
                        // This check and the one on the closer must agree. Example: {"a":[]}
                        // becomes "{\n  \"a\": []\n}".
                        if (closer is ']' or '}')
                            break; // empty, stays on one line
                        indent++;
                        NewLine();
                        break;
                    }
                case ']': case '}':
                    if (previous is not ('[' or '{'))
                    {
                        // The input parsed, so brackets balance. The floor keeps the count from
                        // going negative, where Append would throw.
                        indent = Math.Max(indent - 1, 0);
                        NewLine();
                    }
                    output.Append(c);
                    break;
                case ',':
                    output.Append(c);
                    NewLine();
                    break;
                case ':':
                    output.Append(": ");
                    break;
                default:
                    // Whitespace outside strings is dropped and replaced by the layout above.
                    if (!char.IsWhiteSpace(c)) output.Append(c);
                    break;
            }
        }

        return output.ToString();
    }

    #region ModelInUse / TakesEffort — which model the chat talks to, and whether effort means anything

    /// <summary>
    /// Whether a link out of a message body may be opened. A model can put any string in a link
    /// (e.g. <c>file:///Users/.../x</c>), so only what is safe to open passes — web and mail
    /// addresses — and everything else is discarded.
    /// </summary>
    public static bool OpensLink(string url) =>
        Uri.TryCreate(url, UriKind.Absolute, out Uri? uri)
            && uri.Scheme.ToLowerInvariant() is "http" or "https" or "mailto";

    /// <summary>
    /// The model the chat talks to right now: the chat's own pick wins, then the agent's
    /// model, then the default — the first of them that names an existing connection, and
    /// empty when none does.
    /// </summary>
    public static string ModelInUse(string chatModel, Agent? agent, string defaultModel, IEnumerable<Connection> connections)
    {
        // Only ids of connections that exist — a model saved under a connection that
        // no longer exists is ignored.
        HashSet<string> ids = connections.Select(c => c.Id).ToHashSet();
        // A model id is "connection/model". The slash must be neither the first nor the last
        // character, and the part before the first slash must be a known connection id. Example:
        // "work/x" counts only if a connection "work" exists. With no agent, its slot is "" and
        // never matches.
        return new[] { chatModel, agent?.Model ?? "", defaultModel }
            .FirstOrDefault(m => m.IndexOf('/') is > 0 and var i && i < m.Length - 1 && ids.Contains(m[..i])) ?? "";
    }

    /// <summary>Whether the model in use answers <c>/effort</c> — a model not in the list is not offered effort.</summary>
    public static bool TakesEffort(string chatModel, Agent? agent, string defaultModel, IEnumerable<Connection> connections, IEnumerable<ModelInfo> models)
    {
        // When no candidate matches, the id is "", and effort is offered only if a listed model
        // has that exact id.
        string id = ModelInUse(chatModel, agent, defaultModel, connections);
        return models.FirstOrDefault(m => m.Id == id)?.Effort == true;
    }
    #endregion

    #region ModelName / CostWord — how a model reads here, and what it costs to send one in

    /// <summary>
    /// A model id as it reads here — the one the connection's own list gives it, else the part after the
    /// provider.
    /// </summary>
    public static string ModelName(string id, IEnumerable<ModelInfo> models)
    {
        ModelInfo? model = models.FirstOrDefault(m => m.Id == id);
        if (model is not null) return model.Name;
        // Without a list entry, everything after the first slash is shown. "a/b/c" reads "b/c",
        // and an id without a slash is shown as it is.
        int slash = id.IndexOf('/');
        if (slash < 0) return id;
        return id[(slash + 1)..];
    }

    /// <summary>
    /// What a model costs per message, spoken — a tier rather than a price, because the order is
    /// what anyone chooses by; <c>null</c> for a tier this does not know.
    /// </summary>
    public static string? CostWord(ModelInfo m) => m.Cost switch
    {
        "low" => ChatTexts.Model_CostLow,
        "medium" => ChatTexts.Model_CostMedium,
        "high" => ChatTexts.Model_CostHigh,
        _ => null,
    };

    #endregion
    #region German / strings / labels — CultureInfo.GetCultureInfo, formatting, and what a step says

    /// <summary>German formatting — plural and thousand separators — tied to the text it prints, not to whatever the machine's own language is.</summary>
    private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");

    /// <summary>What a step says in its current state — the sentence the log and the live line show.</summary>
    public static string Label(ToolCall c, IEnumerable<Connector> connectors, bool queued = false, bool routine = false)
    {
        StepVerbs verbs = Verbs(c, connectors);
        // Only remember and forget get their own failure and denial sentences. Every other step
        // embeds its plain wording.
        bool remember = c.Name == "remember";
        return c.Status switch
        {
            ToolCallStatus.Failed => IsMemoryCall(c) ? remember ? ChatTexts.Step_RememberFailed : ChatTexts.Step_ForgetFailed
                : F(ChatTexts.Step_Failed, verbs.Plain),
            ToolCallStatus.Denied => IsMemoryCall(c) & remember ? F(ChatTexts.Step_NotRemembered, c.Content)
                : F(routine ? ChatTexts.Step_NotAllowed : ChatTexts.Step_Denied, verbs.Plain),
            ToolCallStatus.Running => AtWork(c, queued) ? verbs.Now : (queued ? F(ChatTexts.Step_Next, verbs.Plain) : verbs.Plain),
            ToolCallStatus.Done => verbs.Done,
            ToolCallStatus.Pending => F(ChatTexts.Step_Waiting, verbs.Plain),
            ToolCallStatus.Cancelled => F(ChatTexts.Step_Cancelled, verbs.Plain),
            _ => verbs.Plain,
        };
    }

    /// <summary>What a finished or failed step found or ran into, shown under it — null when there is nothing to say.</summary>
    public static StepResult? Result(ToolCall c)
    {
        switch (c.Status)
        {
            case ToolCallStatus.Done:
                // A memory step's "result" is just its confirmation sentence — no folder opener.
                if (!c.IsConnector && c.Name is "list_files" or "read_file" or "web_search" or "web_fetch")
                    return c.Result.Length == 0 ? null : new StepResult(ChatTexts.Step_Result, Excerpt(c.Result));
                return null;
            case ToolCallStatus.Failed:
                // Drops the 7-character "Error: " prefix when present.
                string reason = c.Result.StartsWith("Error: ", StringComparison.Ordinal) ? c.Result[7..] : c.Result;
                if (!c.IsConnector)
                {
                    // A message that names nothing this knows keeps the run unmarked.
                    string? s = FileFailure(reason);
                    // Built-in failures show only reasons FileFailure recognises. Connector
                    // failures show an excerpt of the raw reason.
                    return s is null ? null : new StepResult(ChatTexts.Step_Message, s);
                }
                return reason.Length == 0 ? null : new StepResult(ChatTexts.Step_Message, Excerpt(reason));
            default:
                return null;
        }
    }

    /// <summary>
    /// The more specific reason a failed file change ran into, in its own words — or null for one
    /// that says nothing this knows, which keeps the run marked as what it is rather than guessing.
    /// </summary>
    public static string? FileFailure(string reason) => new (string Token, string Says)[]
    {
        ("already exists", ChatTexts.Failure_Exists),
        ("another disk than the trash", ChatTexts.Failure_OtherDisk),
        ("has no trash", ChatTexts.Failure_NoTrash),
        ("is not a file", ChatTexts.Failure_NotAFile),
        ("does not exist", ChatTexts.Failure_Missing),
        ("outside the folder", ChatTexts.Failure_Outside),
        ("Memory is full", ChatTexts.Failure_MemoryFull),
        ("Account numbers", ChatTexts.Failure_AccountNumbers),
        ("Memory is switched off", ChatTexts.Failure_MemoryOff),
        ("at most 200 characters", ChatTexts.Failure_NoteTooLong),
        ("in one answer", ChatTexts.Failure_FivePerAnswer),
        ("no note with that id", ChatTexts.Failure_NoNote),
        ("cannot save or remove notes", ChatTexts.Failure_NoMemoryHere),
        ("not switched on for this rennevel account", ChatTexts.Failure_SearchOff),
        ("search limit is reached", ChatTexts.Failure_SearchLimit),
        ("local network", ChatTexts.Failure_LocalPage),
        ("page answered HTTP", ChatTexts.Failure_PageError),
        ("not a web page", ChatTexts.Failure_NotAPage),
        ("page could not be reached", ChatTexts.Failure_PageUnreachable),
        ("search service", ChatTexts.Failure_SearchFailed),
        ("redirects to another site", ChatTexts.Failure_Redirect),
        ("did not answer in time", ChatTexts.Failure_PageSlow),
    }.FirstOrDefault(k => reason.Contains(k.Token, StringComparison.Ordinal)).Says;

    /// <summary>The opening lines of whatever is long or many-lined — enough to read, never the whole: at most 20 lines and 2000 characters.</summary>
    public static string Excerpt(string s)
    {
        // Lines are cut first, then characters. Example: 30 lines of 10 characters give 20 lines,
        // 219 characters, plus the cut marker.
        string[] lines = s.Split('\n');
        var taken = string.Join('\n', lines.Take(20));
        if (taken.Length > 2000) taken = taken[..2000];
        // The cut marker is added only when something was dropped.
        return taken.Length < s.Length ? taken + "\n" + ChatTexts.Step_Cut : taken;
    }

    #endregion
}
