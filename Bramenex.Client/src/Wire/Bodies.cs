using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Bramenex.Client.Wire.Bodies;

// Request and response bodies for the backend routes.
    /// <summary>Empty request body.</summary>
    public sealed record Empty;
    /// <summary>Process request: the again flag, with an optional source and model.</summary>
    public sealed record Process(bool Again, string? From = null, string? Model = null);
    /// <summary>GET /auth/url response.</summary>
    public sealed record AuthUrl([property: JsonPropertyName("authURL")] string AuthURL);
    /// <summary>Routine runs sub-route.</summary>
    public sealed record RoutineRun(string ChatId);
    /// <summary>Directory service list.</summary>
    public sealed record DirectoryList(IReadOnlyList<DirectoryService> Services);

    /// <summary>Add connection form.</summary>
    public sealed record NewConnection(string Name, string Kind, string BaseURL, string ApiKey)
    {
        /// <summary>Leaves the API key out of the text form.</summary>
        public override string ToString() => $"NewConnection {{ Name = {Name}, Kind = {Kind}, BaseURL = {BaseURL} }}";
    }

    /// <summary>Default ChatModel setting.</summary>
    public sealed record DefaultModel(string Model);

    /// <summary>Request body for a new chat.</summary>
    public sealed record NewChat(string AgentId, string? Model = null, string? Folder = null, string? Effort = null);

    /// <summary>Request body for a chat update.</summary>
    public sealed record ChatPatch
    {
        /// <summary>Chat title.</summary>
        public string? Title { get; init; }
        /// <summary>Auto-title setting.</summary>
        public bool? Auto { get; init; }
        /// <summary>Chat model.</summary>
        public string? Model { get; init; }
        /// <summary>Working folder of the chat.</summary>
        public string? Folder { get; init; }
        /// <summary>Reasoning effort for the chat.</summary>
        public string? Effort { get; init; }
        /// <summary>Connectors chosen for the chat.</summary>
        [JsonConverter(typeof(ConnectorsConverter))]
        public IReadOnlyList<string>? Connectors { get; init; }
        /// <summary>Archives or restores the chat.</summary>
        public bool? Archived { get; init; }
        /// <summary>Skills override.</summary>
        public IReadOnlyList<string>? Skills { get; init; }
    }

    /// <summary>Request body for send / steer / stop.</summary>
    public sealed record NewMessage(string Text, IReadOnlyList<string> Attachments);

    /// <summary>Request body for POST /pending/{id}.</summary>
    public sealed record Approval(bool Allow, bool? Always = null);

    /// <summary>Tool permission entry.</summary>
    public sealed record ToolPermission(string Permission);

    /// <summary>Request: team:login.</summary>
    public sealed record TeamLogin(string ServerURL);

    /// <summary>Request: team:choice.</summary>
    public sealed record TeamChoice(string TeamId);

    /// <summary>Request: memory:set.</summary>
    public sealed record MemoryEnabled(bool Enabled);
    /// <summary>Request: memory:text.</summary>
    public sealed record MemoryText(string Text);

    /// <summary>Create meeting draft request.</summary>
    public sealed record NewMeeting(string? Title = null, string? Template = null, string? Model = null);

    /// <summary>Speaker rename inside the detail route.</summary>
    public sealed record SpeakerName(string Id, string Name);

    /// <summary>Update meeting metadata request.</summary>
    public sealed record MeetingUpdate(string Title, string Template, string Model,
        IReadOnlyList<SpeakerName>? Speakers = null);

    /// <summary>Mark/Unmark meeting request.</summary>
    public sealed record MeetingChecked(bool Checked);

    /// <summary>Stopped recording attachment.</summary>
    public sealed record AudioAttachment(string Path, double Seconds);

    /// <summary>Live preview start request.</summary>
    public sealed record LiveStart(string Path);

    /// <summary>Live preview answer.</summary>
    public sealed record LiveAnswer(bool Live);

    /// <summary>Field patch: a null property keeps the field, a value replaces it.</summary>
    public sealed record FieldPatch(string? Value = null, bool? Confirmed = null);

    /// <summary>Summary patch.</summary>
    public sealed record SummaryPatch(string? Text = null, bool? Confirmed = null);

    /// <summary>Export target.</summary>
    public sealed record ExportTarget(string? Path = null);

    /// <summary>Template import request.</summary>
    public sealed record NewMeetingTemplate(string Path, string? Name = null);

    /// <summary>Template patch; fields are omitted when unchanged.</summary>
    public sealed record MeetingTemplatePatch(string? Name = null, bool? Default = null);

    /// <summary>Meetings settings patch.</summary>
    public sealed record MeetingSettingsPatch(string? Folder = null, int? AudioRetentionDays = null,
        bool? OneSpeaker = null, bool? Expert = null, bool? LivePreview = null);

    /// <summary>Speakers page "Merge".</summary>
    public sealed record SpeakersMerge(IReadOnlyList<string> From, string Into);

    /// <summary>Glossaries page adding one term.</summary>
    public sealed record GlossaryTerm(string Term, string? Heard = null);

    /// <summary>Response to adding a glossary term.</summary>
    public sealed record GlossaryAdded(Skill Skill, bool Changed, bool TeamInEffect);
