/*
 * Sends each request to the core over one shared HttpClient, which carries the base address and
 * bearer header for the object's whole life. Every public method escapes its id segments with E,
 * then goes through Get, Delete or one of the two Call overloads. All of those funnel into
 * SendAsync, and where an answer is expected, into Read. SendAsync hands back only successful
 * responses and turns any other status into a CoreException after reading the error envelope and
 * logging a warning. Every network step runs inside Transport, so socket and I/O failures all come
 * out as the same core_down code. EventsAsync is the only long-lived call: it streams the body and
 * decodes server-sent events as they arrive, rather than reading one JSON answer.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Bramenex.Client.Events;
using Bramenex.Client.Wire;
using Bodies = Bramenex.Client.Wire.Bodies;
using SkillBodies = Bramenex.Client.Wire.SkillBodies;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Bramenex.Client.Api;

/// <summary>
/// The client's HTTP connection to <c>coworkd</c> on 127.0.0.1: one method per call, JSON through
/// <see cref="WireJson"/>, the launch token as a bearer header. Every route the client uses is written
/// down here and nowhere else; the stand-in core (stubs/coworkd) serves exactly these.
/// A non-2xx answer becomes a <see cref="CoreException"/> with the body's code and the status; a
/// connection that fails becomes <c>core_down</c>.
/// </summary>
public sealed class CoreApi : IDisposable
{
    /// <summary>
    /// Shared by every call, including a running event stream; routes are relative with no leading
    /// slash, so each resolves against the BaseAddress set in the constructor.
    /// </summary>
    private readonly HttpClient http;
    /// <summary>
    /// Written only when the core answers with a failure status; transport failures and successful
    /// calls are not logged here.
    /// </summary>
    private readonly ILogger log;

    public CoreApi(Uri baseUrl, string token, ILogger? log = null)
    {
        // No client-wide timeout: /events stays open for the whole connection.
        this.http = new HttpClient { BaseAddress = baseUrl, Timeout = Timeout.InfiniteTimeSpan };
        // Set once on the default headers, so every request, /events included, carries the same
        // token until the client is disposed.
        this.http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // The null logger lets SendAsync log unconditionally without checking whether a logger was
        // supplied.
        this.log = log ?? NullLogger.Instance;
    }

    /// <summary>
    /// Disposing the HttpClient ends any open event stream, and any later call fails; the resulting
    /// ObjectDisposedException is not one Transport turns into core_down.
    /// </summary>
    public void Dispose() => this.http.Dispose();

    // ---- events ----

    /// <summary>The core's event stream (<c>GET /events</c>), decoded; events this client does not know are skipped.</summary>
    public async IAsyncEnumerable<CoreEvent> EventsAsync([EnumeratorCancellation] CancellationToken ct)
    {
        // ResponseHeadersRead makes the send return as soon as headers arrive; the default option
        // would wait for the whole body, which on an open event stream never ends. The using keeps
        // the response open until the enumeration finishes or the caller stops iterating.
        using var response = await SendAsync(HttpMethod.Get, "events", null, ct, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
        // Even getting the stream goes through Transport, so a connection that drops right after
        // the headers still reads as core_down.
        await using var stream = await Transport(() => response.Content.ReadAsStreamAsync(ct)).ConfigureAwait(false);
        // One parser gets every chunk of this connection, so an event split across two reads can
        // be held until the rest arrives.
        var parser = new SseParser();
        // Reused for every read; Feed only sees the first n bytes, so stale bytes from a longer
        // earlier read are never parsed.
        var buffer = new byte[8192];
        while (true)
        {
            // Cancelling ct surfaces as OperationCanceledException straight to the caller, since
            // Transport only rewraps HttpRequestException and IOException.
            int n = await Transport(() => stream.ReadAsync(buffer, ct).AsTask()).ConfigureAwait(false);
            // A zero-byte read means the core closed the stream; the enumeration then just ends
            // without an exception, and whether to reconnect is left to the caller.
            if (n == 0) yield break;
            // Feed may yield zero, one or several events per chunk, depending on how many complete
            // ones the bytes close.
            foreach (var e in parser.Feed(buffer.AsSpan(0, n)))
            {
                // Decode returns null for event types this client has no case for, and those are
                // dropped instead of ending the stream.
                if (CoreEvent.Decode(e.Type, e.Data) is { } decoded) yield return decoded;
            }
        }
    }

    // ---- chats ----

    public Task<Chat> GetChatAsync(string id, CancellationToken ct = default) => Get<Chat>($"chats/{E(id)}", ct);

    /// <summary>
    /// The core wraps the list in a ModelList object; only its Models list is handed back.
    /// </summary>
    public async Task<IReadOnlyList<ModelInfo>> ModelsAsync(CancellationToken ct = default) =>
        (await Get<ModelList>("models", ct).ConfigureAwait(false)).Models;

    /// <summary>
    /// Returns the chat as the core created it, so its id comes from the answer, not from the
    /// request body.
    /// </summary>
    public Task<Chat> CreateChatAsync(Bodies.NewChat chat, CancellationToken ct = default) => Call<Bodies.NewChat, Chat>(HttpMethod.Post, "chats", chat, ct);

    public Task SendMessageAsync(string id, string text, IReadOnlyList<string> attachments, CancellationToken ct = default) =>
        Call(HttpMethod.Post, $"chats/{E(id)}/messages", new Bodies.NewMessage(text, attachments), ct);

    /// <summary>
    /// Bodies.Empty is sent because Call always builds JSON content; a POST that needs no data
    /// still carries an empty object.
    /// </summary>
    public Task CancelTurnAsync(string id, CancellationToken ct = default) => Call(HttpMethod.Post, $"chats/{E(id)}/cancel", new Bodies.Empty(), ct);

    public Task ApproveAsync(string chatId, string toolCallId, bool allow, bool always, CancellationToken ct = default) =>
        Call(HttpMethod.Post, $"chats/{E(chatId)}/tools/{E(toolCallId)}", new Bodies.Approval(allow, always), ct);

    public Task<Chat> PatchChatAsync(string id, Bodies.ChatPatch patch, CancellationToken ct = default) =>
        Call<Bodies.ChatPatch, Chat>(HttpMethod.Patch, $"chats/{E(id)}", patch, ct);

    /// <summary>
    /// Like every Delete route, only success matters; whatever body the core sends back is
    /// discarded.
    /// </summary>
    public Task DeleteChatAsync(string id, CancellationToken ct = default) => Delete($"chats/{E(id)}", ct);

    /// <summary>The meeting's own chat, made on first ask.</summary>
    public Task<Chat> MeetingChatAsync(string meetingId, CancellationToken ct = default) =>
        Call<Bodies.Empty, Chat>(HttpMethod.Post, $"meetings/{E(meetingId)}/chat", new Bodies.Empty(), ct);

    // ---- memory ----

    public Task<Memory> SetMemoryEnabledAsync(bool enabled, CancellationToken ct = default) =>
        Call<Bodies.MemoryEnabled, Memory>(HttpMethod.Put, "memory/enabled", new Bodies.MemoryEnabled(enabled), ct);

    public Task AddNoteAsync(string text, CancellationToken ct = default) =>
        Call(HttpMethod.Post, "memory/notes", new Bodies.MemoryText(text), ct);

    public Task ChangeNoteAsync(string id, string text, CancellationToken ct = default) =>
        Call(HttpMethod.Put, $"memory/notes/{E(id)}", new Bodies.MemoryText(text), ct);

    public Task DeleteNoteAsync(string id, CancellationToken ct = default) => Delete($"memory/notes/{E(id)}", ct);

    public Task DeleteAllNotesAsync(CancellationToken ct = default) => Delete("memory/notes", ct);

    // ---- connections and models ----

    public Task<Connection> AddConnectionAsync(Bodies.NewConnection connection, CancellationToken ct = default) =>
        Call<Bodies.NewConnection, Connection>(HttpMethod.Post, "connections", connection, ct);

    public Task DeleteConnectionAsync(string id, CancellationToken ct = default) => Delete($"connections/{E(id)}", ct);

    public Task SetDefaultModelAsync(string model, CancellationToken ct = default) =>
        Call(HttpMethod.Put, "models/default", new Bodies.DefaultModel(model), ct);

    // ---- connectors ----

    /// <summary>An empty key leaves the connector waiting for a sign-in.</summary>
    public Task<Connector> AddConnectorAsync(string name, string url, string key, CancellationToken ct = default) =>
        Call<SettingsBodies.NewConnector, Connector>(HttpMethod.Post, "connectors", new SettingsBodies.NewConnector(name, url, key), ct);

    /// <summary>
    /// Address and server names travel as a MailAccount, while the password goes beside it as a
    /// separate field of the request body.
    /// </summary>
    public Task<Connector> AddMailboxAsync(string address, string password, string imap, string smtp, CancellationToken ct = default) =>
        Call<SettingsBodies.NewMailbox, Connector>(HttpMethod.Post, "connectors/mailbox",
            new SettingsBodies.NewMailbox(new MailAccount { Address = address, Imap = imap, Smtp = smtp }, password), ct);

    public Task DeleteConnectorAsync(string id, CancellationToken ct = default) => Delete($"connectors/{E(id)}", ct);

    public Task RefreshConnectorAsync(string id, CancellationToken ct = default) =>
        Call(HttpMethod.Post, $"connectors/{E(id)}/refresh", new Bodies.Empty(), ct);

    public Task SetToolPermissionAsync(string connectorId, string tool, string permission, CancellationToken ct = default) =>
        Call(HttpMethod.Put, $"connectors/{E(connectorId)}/tools/{E(tool)}", new Bodies.ToolPermission(permission), ct);

    /// <summary>The address the person opens in the browser to sign the connector in.</summary>
    public async Task<string> ConnectorLoginAsync(string id, CancellationToken ct = default) =>
        (await Call<Bodies.Empty, Bodies.AuthUrl>(HttpMethod.Post, $"connectors/{E(id)}/login", new Bodies.Empty(), ct).ConfigureAwait(false)).AuthURL;

    public Task EndConnectorLoginAsync(string id, CancellationToken ct = default) => Delete($"connectors/{E(id)}/login", ct);

    /// <summary>
    /// The query text is escaped with E like a path segment, so spaces and ampersands stay inside
    /// the q parameter; the warning in SendAsync logs only the part before '?'.
    /// </summary>
    public async Task<IReadOnlyList<DirectoryService>> SearchDirectoryAsync(string query, CancellationToken ct = default) =>
        (await Get<Bodies.DirectoryList>($"directory?q={E(query)}", ct).ConfigureAwait(false)).Services;

    // ---- team ----

    /// <summary>The address the person opens in the browser to sign in to the team server.</summary>
    public async Task<string> TeamLoginAsync(string serverUrl, CancellationToken ct = default) =>
        (await Call<Bodies.TeamLogin, Bodies.AuthUrl>(HttpMethod.Post, "team/login", new Bodies.TeamLogin(serverUrl), ct).ConfigureAwait(false)).AuthURL;

    /// <summary>
    /// Sends only the team id; callers do not get the new team choice back from this call.
    /// </summary>
    public Task ChooseTeamAsync(string teamId, CancellationToken ct = default) =>
        Call(HttpMethod.Put, "team/choice", new Bodies.TeamChoice(teamId), ct);

    public Task SyncTeamAsync(CancellationToken ct = default) => Call(HttpMethod.Post, "team/sync", new Bodies.Empty(), ct);

    public Task SignOutAsync(CancellationToken ct = default) => Delete("team", ct);

    /// <summary>
    /// Skill sync on, with its code: <paramref name="code"/> is the code the person knows, the second argument a
    /// code being set for the first time, and <paramref name="reset"/> starts over under <paramref name="code"/>.
    /// </summary>
    public Task<SkillSync> SetSkillSyncAsync(string? code, string? newCode, bool reset, CancellationToken ct = default) =>
        Call<SettingsBodies.SkillSyncChange, SkillSync>(HttpMethod.Put, "skill-sync", new SettingsBodies.SkillSyncChange(code, newCode, reset), ct);

    public Task StopSkillSyncAsync(CancellationToken ct = default) => Delete("skill-sync", ct);

    // ---- agents and skills ----

    /// <summary>Saves an agent; one with an empty id is created.</summary>
    public Task<Agent> SaveAgentAsync(Agent agent, CancellationToken ct = default) => Call<Agent, Agent>(HttpMethod.Post, "agents", agent, ct);

    public Task DeleteAgentAsync(string id, CancellationToken ct = default) => Delete($"agents/{E(id)}", ct);

    public Task<Skill> GetSkillAsync(string id, CancellationToken ct = default) => Get<Skill>($"skills/{E(id)}", ct);

    /// <summary>Creates a skill when <paramref name="id"/> is null, else changes it.</summary>
    public Task<Skill> SaveSkillAsync(string? id, SkillBodies.SkillText text, CancellationToken ct = default) =>
        id is null
            ? Call<SkillBodies.SkillText, Skill>(HttpMethod.Post, "skills", text, ct)
            : Call<SkillBodies.SkillText, Skill>(HttpMethod.Put, $"skills/{E(id)}", text, ct);

    public Task ProposeSkillAsync(string id, SkillBodies.SkillProposal proposal, CancellationToken ct = default) =>
        Call(HttpMethod.Post, $"skills/{E(id)}/proposals", proposal, ct);

    public Task DeleteSkillAsync(string id, CancellationToken ct = default) => Delete($"skills/{E(id)}", ct);

    public Task SetSkillOffAsync(string id, bool off, CancellationToken ct = default) =>
        Call(HttpMethod.Put, $"skills/{E(id)}/off", new SkillBodies.OffRequest(off), ct);

    /// <summary>Imports a .md or .zip file; <c>conflict</c> on a taken name unless <paramref name="replace"/>.</summary>
    public Task<SkillBodies.ImportResult> ImportSkillAsync(string path, bool replace, CancellationToken ct = default) =>
        Call<SkillBodies.ImportRequest, SkillBodies.ImportResult>(HttpMethod.Post, "skills/import", new SkillBodies.ImportRequest(path, replace), ct);

    /// <summary>
    /// The flag goes in the body so the core can refuse or accept the share depending on whether
    /// the person confirmed the skill's personal data.
    /// </summary>
    public Task<SkillBodies.SharedSkill> ShareSkillAsync(string id, bool confirmPersonalData, CancellationToken ct = default) =>
        Call<SkillBodies.ShareRequest, SkillBodies.SharedSkill>(HttpMethod.Post, $"skills/{E(id)}/share", new SkillBodies.ShareRequest(confirmPersonalData), ct);

    // ---- routines ----

    /// <summary>Saves a routine; one with an empty id is created.</summary>
    public Task<Routine> SaveRoutineAsync(Routine routine, CancellationToken ct = default) => Call<Routine, Routine>(HttpMethod.Post, "routines", routine, ct);

    /// <summary>Runs the routine now; returns the chat it writes into.</summary>
    public async Task<string> RunRoutineAsync(string id, CancellationToken ct = default) =>
        (await Call<Bodies.Empty, Bodies.RoutineRun>(HttpMethod.Post, $"routines/{E(id)}/run", new Bodies.Empty(), ct).ConfigureAwait(false)).ChatId;

    public Task DeleteRoutineAsync(string id, CancellationToken ct = default) => Delete($"routines/{E(id)}", ct);

    // ---- meetings ----

    public Task<Meeting> GetMeetingAsync(string id, CancellationToken ct = default) => Get<Meeting>($"meetings/{E(id)}", ct);

    public Task<Meeting> CreateMeetingAsync(Bodies.NewMeeting meeting, CancellationToken ct = default) =>
        Call<Bodies.NewMeeting, Meeting>(HttpMethod.Post, "meetings", meeting, ct);

    public Task<Meeting> ConsentAsync(string id, CancellationToken ct = default) =>
        Call<Bodies.Empty, Meeting>(HttpMethod.Post, $"meetings/{E(id)}/consent", new Bodies.Empty(), ct);

    public Task<Meeting> SetMeetingCheckedAsync(string id, bool isChecked, CancellationToken ct = default) =>
        Call<Bodies.MeetingChecked, Meeting>(HttpMethod.Put, $"meetings/{E(id)}/checked", new Bodies.MeetingChecked(isChecked), ct);

    public Task<Meeting> PatchFieldAsync(string id, string field, Bodies.FieldPatch patch, CancellationToken ct = default) =>
        Call<Bodies.FieldPatch, Meeting>(HttpMethod.Patch, $"meetings/{E(id)}/fields/{E(field)}", patch, ct);

    public Task<Meeting> PatchSummaryAsync(string id, Bodies.SummaryPatch patch, CancellationToken ct = default) =>
        Call<Bodies.SummaryPatch, Meeting>(HttpMethod.Patch, $"meetings/{E(id)}/summary", patch, ct);

    public Task<Meeting> UpdateMeetingAsync(string id, Bodies.MeetingUpdate update, CancellationToken ct = default) =>
        Call<Bodies.MeetingUpdate, Meeting>(HttpMethod.Patch, $"meetings/{E(id)}", update, ct);

    public Task<Meeting> MergeSpeakersAsync(string id, IReadOnlyList<string> from, string into, CancellationToken ct = default) =>
        Call<Bodies.SpeakersMerge, Meeting>(HttpMethod.Post, $"meetings/{E(id)}/speakers/merge", new Bodies.SpeakersMerge(from, into), ct);

    /// <summary>Makes one speaker of all (the meeting had one voice).</summary>
    public Task<Meeting> JoinSpeakersAsync(string id, CancellationToken ct = default) =>
        Call<Bodies.Empty, Meeting>(HttpMethod.Post, $"meetings/{E(id)}/speakers/join", new Bodies.Empty(), ct);

    /// <summary>Writes the meeting's document; a null path leaves the place to the core.</summary>
    public Task<Meeting> ExportMeetingAsync(string id, string? path, CancellationToken ct = default) =>
        Call<Bodies.ExportTarget, Meeting>(HttpMethod.Post, $"meetings/{E(id)}/export", new Bodies.ExportTarget(path), ct);

    public Task<Meeting> AttachAudioAsync(string id, string path, double seconds, CancellationToken ct = default) =>
        Call<Bodies.AudioAttachment, Meeting>(HttpMethod.Put, $"meetings/{E(id)}/audio", new Bodies.AudioAttachment(path, seconds), ct);

    /// <summary>Starts the live preview over the growing recording; false when the core won't run one.</summary>
    public async Task<bool> StartMeetingLiveAsync(string id, string path, CancellationToken ct = default) =>
        (await Call<Bodies.LiveStart, Bodies.LiveAnswer>(HttpMethod.Post, $"meetings/{E(id)}/live", new Bodies.LiveStart(path), ct).ConfigureAwait(false)).Live;

    public Task<Bodies.GlossaryAdded> AddGlossaryTermAsync(string term, string heard, CancellationToken ct = default) =>
        Call<Bodies.GlossaryTerm, Bodies.GlossaryAdded>(HttpMethod.Post, "glossary", new Bodies.GlossaryTerm(term, heard), ct);

    /// <summary>
    /// The from and model arguments are optional and passed into the Process body as they are, null
    /// included.
    /// </summary>
    public Task ProcessMeetingAsync(string id, bool again, string? from = null, string? model = null, CancellationToken ct = default) =>
        Call(HttpMethod.Post, $"meetings/{E(id)}/process", new Bodies.Process(again, from, model), ct);

    public Task DeleteMeetingLiveAsync(string id, CancellationToken ct = default) => Delete($"meetings/{E(id)}/live", ct);

    public Task DeleteAudioAsync(string id, CancellationToken ct = default) => Delete($"meetings/{E(id)}/audio", ct);

    public Task DeleteMeetingAsync(string id, CancellationToken ct = default) => Delete($"meetings/{E(id)}", ct);

    public Task DownloadSpeechModelsAsync(CancellationToken ct = default) => Call(HttpMethod.Post, "speech/models", new Bodies.Empty(), ct);

    public Task DeleteSpeechModelsAsync(CancellationToken ct = default) => Delete("speech/models", ct);

    public Task AddMeetingTemplateAsync(Bodies.NewMeetingTemplate template, CancellationToken ct = default) =>
        Call(HttpMethod.Post, "meeting-templates", template, ct);

    public Task UpdateMeetingTemplateAsync(string id, Bodies.MeetingTemplatePatch patch, CancellationToken ct = default) =>
        Call(HttpMethod.Patch, $"meeting-templates/{E(id)}", patch, ct);

    public Task DeleteMeetingTemplateAsync(string id, CancellationToken ct = default) => Delete($"meeting-templates/{E(id)}", ct);

    public Task SetMeetingSettingsAsync(Bodies.MeetingSettingsPatch patch, CancellationToken ct = default) =>
        Call(HttpMethod.Patch, "meeting-settings", patch, ct);

    // ---- plumbing ----

    private static string E(string part) => Uri.EscapeDataString(part);

    /// <summary>The generated metadata for <typeparamref name="T"/>: the wire context first, then the skills context.</summary>
    private static JsonTypeInfo<T> Info<T>() =>
        (JsonTypeInfo<T>)(WireJson.Default.GetTypeInfo(typeof(T)) ?? SkillsJson.Default.GetTypeInfo(typeof(T))
            ?? throw new InvalidOperationException($"{typeof(T).Name} is not in the wire context"));

    /// <summary>
    /// The response is disposed only after Read has consumed its body, which the default
    /// ResponseContentRead option has already buffered.
    /// </summary>
    private async Task<T> Get<T>(string route, CancellationToken ct)
    {
        using var response = await SendAsync(HttpMethod.Get, route, null, ct).ConfigureAwait(false);
        return await Read<T>(response, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Awaiting SendAsync is what raises a CoreException on failure; the using just releases the
    /// successful response unread.
    /// </summary>
    private async Task Delete(string route, CancellationToken ct)
    {
        using var response = await SendAsync(HttpMethod.Delete, route, null, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// The body is serialized with the generated metadata from Info, so only types registered in
    /// one of the two JSON contexts can be sent; anything else throws InvalidOperationException
    /// before any request goes out.
    /// </summary>
    private async Task Call<TBody>(HttpMethod method, string route, TBody body, CancellationToken ct)
    {
        using var response = await SendAsync(method, route, JsonContent.Create(body, Info<TBody>()), ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Both the request type and the answer type go through Info, so each must be known to the wire
    /// or skills context.
    /// </summary>
    private async Task<T> Call<TBody, T>(HttpMethod method, string route, TBody body, CancellationToken ct)
    {
        using var response = await SendAsync(method, route, JsonContent.Create(body, Info<TBody>()), ct).ConfigureAwait(false);
        return await Read<T>(response, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// An answer whose JSON is the literal null deserializes to null and becomes an upstream error
    /// carrying the success status, for example 200. Invalid JSON leaves ReadFromJsonAsync as a
    /// JsonException, which Transport does not rewrap.
    /// </summary>
    private static async Task<T> Read<T>(HttpResponseMessage response, CancellationToken ct) =>
        await Transport(() => response.Content.ReadFromJsonAsync(Info<T>(), ct)).ConfigureAwait(false)
        ?? throw new CoreException("upstream", "the core sent an empty answer", (int)response.StatusCode);

    /// <summary>Sends one request; a 2xx answer is returned, anything else thrown as the body's error.</summary>
    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string route, HttpContent? body, CancellationToken ct,
        HttpCompletionOption completion = HttpCompletionOption.ResponseContentRead)
    {
        // Disposing the request also disposes its JSON content once the send is done; the response
        // keeps its own content, which stays readable after this.
        using var request = new HttpRequestMessage(method, route) { Content = body };
        // With the default completion option the whole body is buffered before this returns;
        // EventsAsync alone passes ResponseHeadersRead.
        var response = await Transport(() => this.http.SendAsync(request, completion, ct)).ConfigureAwait(false);
        // On success, ownership moves to the caller, which must dispose the response; every helper
        // in this class does so with a using.
        if (response.IsSuccessStatusCode) return response;
        // On failure the response is read and disposed here, so callers never see an unsuccessful
        // response, only the exception.
        using (response)
        {
            // The status is taken before the body is read so it is available for the log line and
            // the exception even when the body cannot be parsed.
            int status = (int)response.StatusCode;
            WireError? error = null;
            try
            {
                // The body is expected as {"error":{"code","message"}}; a JSON body without that
                // envelope leaves error null, and a body that is not JSON at all is caught below.
                error = JsonSerializer.Deserialize(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false), WireJson.Default.ErrorEnvelope)?.Error;
            }
            catch (JsonException)
            {
                // Not our error body: the status alone names the failure.
            }
            // The split keeps query strings out of the log, so a directory search shows as
            // "directory" without the person's search text; "-" stands in when the body named no
            // code.
            this.log.LogWarning("coworkd: {Method} {Route} answered {Status} {Code}", method, route.Split('?')[0], status, error?.Code ?? "-");
            // Code falls back to the status: a 404 with no usable body becomes "http_404", and an
            // envelope with an empty code does the same. The message takes the body's text, else
            // the reason phrase, else an empty string.
            throw new CoreException(error is { Code.Length: > 0 } ? error.Code : $"http_{status}", error?.Message ?? response.ReasonPhrase ?? "", status);
        }
    }

    /// <summary>Runs one network step; a connection that fails or breaks off reads as <c>core_down</c>.</summary>
    private static async Task<T> Transport<T>(Func<Task<T>> step)
    {
        // Takes the step as a delegate so the same catch covers sends, stream reads and body reads
        // alike.
        try
        {
            // Cancellation and deserialization errors pass through unchanged; only the two
            // transport exception types are caught.
            return await step().ConfigureAwait(false);
        }
        catch (Exception e) when (e is HttpRequestException or IOException)
        {
            // The status is null because no answer came back; the original exception stays as the
            // inner one, and its message as this one's message.
            throw new CoreException("core_down", e.Message, null, e);
        }
    }
}
