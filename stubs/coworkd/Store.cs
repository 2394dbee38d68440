// A stand-in for the core (coworkd): its records, kept in one JSON file in the data dir, and the JSON
// plumbing of its answers (the client's own wire records through WireJson, errors as {"error":{"code","message"}}).
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization.Metadata;
using Bramenex.Client.Wire;

namespace Coworkd;

/// <summary>A refusal, answered as the error body with its status.</summary>
public sealed class Fail(int status, string code, string message) : Exception(message)
{
    public int Status { get; } = status;
    public string Code { get; } = code;
}

public static class Wire
{
    public static JsonTypeInfo<T> Info<T>() =>
        (JsonTypeInfo<T>)(WireJson.Default.GetTypeInfo(typeof(T)) ?? SkillsJson.Default.GetTypeInfo(typeof(T))
            ?? throw new InvalidOperationException(typeof(T).Name));

    public static string Text<T>(T value) => JsonSerializer.Serialize(value, Info<T>());

    public static IResult Json<T>(T value) => Results.Text(Text(value), "application/json");

    public static async Task<T> Body<T>(HttpRequest request) =>
        await JsonSerializer.DeserializeAsync(request.Body, Info<T>()) ?? throw new Fail(400, "invalid", "Leere Anfrage.");

    public static Task Error(HttpContext http, Fail f)
    {
        http.Response.StatusCode = f.Status;
        http.Response.ContentType = "application/json";
        return http.Response.WriteAsync(Text(new ErrorEnvelope { Error = new WireError { Code = f.Code, Message = f.Message } }));
    }

    public static Fail NotFound(string what) => new(404, "not_found", $"{what} gibt es nicht.");
    public static Fail Invalid(string why) => new(400, "invalid", why);
}

/// <summary>Everything the stand-in keeps. Lists are changed under <see cref="Core"/>'s lock and written out whole.</summary>
public sealed class Store
{
    public string DataDir = "";
    public List<Connection> Connections = [];
    public List<Connector> Connectors = [];
    public List<Agent> Agents = [];
    public List<Chat> Chats = [];
    public List<Routine> Routines = [];
    public List<Skill> Skills = [];
    public SkillSync SkillSync = new();
    public List<Meeting> Meetings = [];
    public List<MeetingTemplate> Templates = [];
    public MeetingSettings MeetingSettings = new();
    public Speech Speech = new() { Status = SpeechStatus.Missing, Size = MeetingWork.SpeechSize };
    public string DefaultModel = "";
    public Team? Team;
    public Memory Memory = new() { Max = 50, MaxLength = 500 };
    /// <summary>Keys and codes, never sent back.</summary>
    public Dictionary<string, string> Secrets = [];

    private string FilePath => Path.Combine(DataDir, "coworkd.json");

    public CoreState State(bool withMessages) => new()
    {
        Connections = Connections, Connectors = Connectors, Agents = Agents,
        Chats = withMessages ? Chats : [.. Chats.Select(c => c with { Messages = [] })],
        Routines = Routines, Skills = Skills, SkillSync = SkillSync, Meetings = Meetings,
        MeetingTemplates = Templates, MeetingSettings = MeetingSettings, Speech = Speech,
        DefaultModel = DefaultModel, Team = Team,
    };

    public static Store Load(string dataDir)
    {
        Directory.CreateDirectory(dataDir);
        var store = new Store { DataDir = dataDir };
        if (File.Exists(store.FilePath))
        {
            var root = JsonNode.Parse(File.ReadAllText(store.FilePath))!;
            var s = root["state"].Deserialize(WireJson.Default.CoreState)!;
            (store.Connections, store.Connectors, store.Agents, store.Chats) = ([.. s.Connections], [.. s.Connectors], [.. s.Agents], [.. s.Chats]);
            (store.Routines, store.Skills, store.Meetings, store.Templates) = ([.. s.Routines], [.. s.Skills], [.. s.Meetings], [.. s.MeetingTemplates]);
            (store.SkillSync, store.MeetingSettings, store.Speech, store.DefaultModel, store.Team) = (s.SkillSync, s.MeetingSettings, s.Speech, s.DefaultModel, s.Team);
            store.Memory = root["memory"].Deserialize(WireJson.Default.Memory)!;
            store.Secrets = root["secrets"]!.AsObject().ToDictionary(kv => kv.Key, kv => (string)kv.Value!);
        }
        // The built-in agent and template exist from the start. The template is a .docx in the data dir, its path its id;
        // it replaces one without a path (as earlier stand-ins kept it), and once deleted it stays deleted.
        if (!store.Agents.Any(a => a.Builtin))
            store.Agents.Insert(0, new Agent { Id = "builtin", Name = "Bramenex", Description = "Dein Assistent", Builtin = true });
        if (!File.Exists(store.FilePath) || store.Templates.RemoveAll(t => t.Path.Length == 0) > 0)
        {
            string standard = Path.Combine(dataDir, "vorlagen", "Standard.docx");
            if (!File.Exists(standard)) MeetingWork.WriteDocx(standard, MeetingWork.StandardFields);
            store.Templates.Insert(0, new MeetingTemplate { Id = standard, Name = "Standard", Path = standard, Fields = MeetingWork.StandardFields.Length,
                IsDefault = !store.Templates.Any(t => t.IsDefault) });
        }
        // A turn or a pass that a restart cut off is not running any more.
        store.Chats = [.. store.Chats.Select(c => c with { Running = false, Waiting = false })];
        return store;
    }

    public void Save()
    {
        var root = new JsonObject
        {
            ["state"] = JsonSerializer.SerializeToNode(State(withMessages: true), WireJson.Default.CoreState),
            ["memory"] = JsonSerializer.SerializeToNode(Memory, WireJson.Default.Memory),
            ["secrets"] = new JsonObject(Secrets.Select(kv => KeyValuePair.Create(kv.Key, (JsonNode?)kv.Value))),
        };
        File.WriteAllText(FilePath + ".tmp", root.ToJsonString());
        File.Move(FilePath + ".tmp", FilePath, overwrite: true);
    }
}
