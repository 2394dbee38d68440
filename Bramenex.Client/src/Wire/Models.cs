namespace Bramenex.Client.Wire
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.Json.Serialization;

    /// <summary>Connectors of a team's owner, as team sync reports them.</summary>
    public sealed record TeamConnectors
    {
        public IReadOnlyList<string> Urls
        {
            get => this.urls;
            // When the payload omits them, Urls keeps an empty list and Mail stays false.
            init => this.urls = ValueList.Of(value);
        }

        private readonly IReadOnlyList<string> urls = ValueList<string>.Empty;

        public bool Mail
        {
            get => this.mail;
            init => this.mail = value;
        }

        private readonly bool mail;
    }

    /// <summary>The server's identity, as the email sign-in reports it: the
    /// account, the teams of that same account, and the team last active for.
    /// <c>SignedIn</c> makes it the sign-in state.
    /// </summary>
    public sealed record Team
    {
        public string ServerURL
        {
            get => this.serverUrl;
            // A null here, from JSON or an initializer, becomes an empty string. Every other
            // string property in these records follows the same rule, so Length checks such as
            // SignedIn's never see null.
            init => this.serverUrl = value ?? "";
        }

        private readonly string serverUrl = "";

        public string Email
        {
            get => this.email;
            // Any non-empty Email makes SignedIn true. Its form is not checked.
            init => this.email = value ?? "";
        }

        private readonly string email = "";

        public string Name
        {
            get => this.name;
            init => this.name = value ?? "";
        }

        private readonly string name = "";

        /// <summary>Every team of the account — drives whether the user must
        /// be asked which team to work in.</summary>
        public IReadOnlyList<TeamMembership> Teams
        {
            get => this.teams;
            // Chosen takes the first membership whose Id equals TeamId, so when several share an
            // Id, the order of this list decides which one is returned.
            init => this.teams = ValueList.Of(value);
        }

        private readonly IReadOnlyList<TeamMembership> teams = ValueList<TeamMembership>.Empty;

        public string TeamId
        {
            get => this.teamId;
            // A TeamId that matches no membership in Teams leaves Chosen null.
            init => this.teamId = value ?? "";
        }

        private readonly string teamId = "";

        public string SyncedAt
        {
            get => this.syncedAt;
            init => this.syncedAt = value ?? "";
        }

        private readonly string syncedAt = "";

        public string DefaultModel
        {
            get => this.defaultModel;
            init => this.defaultModel = value ?? "";
        }

        private readonly string defaultModel = "";

        /// <summary>The connectors of the team's owner, as its last sync named
        /// them.</summary>
        public TeamConnectors Connectors
        {
            get => this.connectors;
            // No default is set, so Connectors stays null when the payload omits it. Readers need
            // a null check.
            init => this.connectors = value;
        }

        private readonly TeamConnectors connectors;

        public WireError Error
        {
            get => this.error;
            // Error is likewise null unless the payload carries one.
            init => this.error = value;
        }

        private readonly WireError error;

        /// <summary>
        /// SignedIn, Chosen and NeedsChoice are kept out of JSON output and recomputed from the
        /// stored fields. NeedsChoice needs two or more teams and no match. Three teams with an
        /// unmatched TeamId give true. A single unmatched team gives false, and so do zero teams.
        /// </summary>
        [JsonIgnore]
        public bool SignedIn => this.Email.Length > 0;

        /// <summary>The team membership whose id matches <c>TeamId</c> among the
        /// account's teams. <c>null</c> when none matches.</summary>
        [JsonIgnore]
        public TeamMembership? Chosen => this.Teams.FirstOrDefault((t) => t.Id == this.TeamId);

        /// <summary>Whether the user must pick a team — more than one, none
        /// chosen yet.</summary>
        [JsonIgnore]
        public bool NeedsChoice => this.Chosen == null && this.Teams.Count > 1;
    }

    /// <summary>
    /// A chat: a conversation with an agent.
    /// </summary>
    public sealed record Chat
    {
        public string Id
        {
            get => this.id;
            init => this.id = value ?? "";
        }

        private readonly string id = "";

        /// <summary>The agent the chat runs with.</summary>
        public string AgentId
        {
            get => this.agentId;
            init => this.agentId = value ?? "";
        }

        private readonly string agentId = "";

        public string Title
        {
            get => this.title;
            init => this.title = value ?? "";
        }

        private readonly string title = "";

        public string CreatedAt
        {
            get => this.createdAt;
            init => this.createdAt = value ?? "";
        }

        private readonly string createdAt = "";

        public string UpdatedAt
        {
            get => this.updatedAt;
            init => this.updatedAt = value ?? "";
        }

        private readonly string updatedAt = "";

        /// <summary>Present when the chat was started by a routine.</summary>
        public string RoutineId
        {
            get => this.routineId;
            init => this.routineId = value ?? "";
        }

        private readonly string routineId = "";

        /// <summary>Present when the chat began as a meeting.</summary>
        public string MeetingId
        {
            get => this.meetingId;
            init => this.meetingId = value ?? "";
        }

        private readonly string meetingId = "";

        /// <summary>true while the agent is working on the chat.</summary>
        public bool Running
        {
            get => this.running;
            init => this.running = value;
        }

        private readonly bool running;

        /// <summary>true when the agent needs a decision before it can continue.</summary>
        public bool Waiting
        {
            get => this.waiting;
            init => this.waiting = value;
        }

        private readonly bool waiting;

        /// <summary>true when the chat runs on its own, started from outside the app.</summary>
        public bool Auto
        {
            get => this.auto;
            init => this.auto = value;
        }

        private readonly bool auto;

        /// <summary>The model override; empty keeps the agent's default.</summary>
        public string Model
        {
            // A null from the payload collapses into the empty string, so it also keeps the
            // default. Effort and Folder behave the same way.
            get => this.model;
            init => this.model = value ?? "";
        }

        private readonly string model = "";

        /// <summary>The effort override; empty keeps the model's default.</summary>
        public string Effort
        {
            get => this.effort;
            init => this.effort = value ?? "";
        }

        private readonly string effort = "";

        /// <summary>The folder the agent gets access to; empty keeps the agent's own.</summary>
        public string Folder
        {
            get => this.folder;
            init => this.folder = value ?? "";
        }

        private readonly string folder = "";

        /// <summary>Which connectors the agent uses in the chat.</summary>
        public IReadOnlyList<string>? Connectors
        {
            get => this.connectors;
            // Null is kept as null rather than handed to ValueList.Of, so an unset connector list
            // stays distinct from an empty one.
            init => this.connectors = value == null ? null : ValueList.Of(value);
        }

        private readonly IReadOnlyList<string>? connectors;

        /// <summary>Whether the agent also acts outside the team folder.</summary>
        public bool Outside
        {
            get => this.outside;
            init => this.outside = value;
        }

        private readonly bool outside;

        /// <summary>true once the chat is archived.</summary>
        public bool Archived
        {
            get => this.archived;
            init => this.archived = value;
        }

        private readonly bool archived;

        /// <summary>Ids of the Skills the chat works with.</summary>
        public IReadOnlyList<string> Skills
        {
            get => this.skills;
            init => this.skills = ValueList.Of(value);
        }

        private readonly IReadOnlyList<string> skills = ValueList<string>.Empty;

        public IReadOnlyList<Message> Messages
        {
            get => this.messages;
            init => this.messages = ValueList.Of(value);
        }

        private readonly IReadOnlyList<Message> messages = ValueList<Message>.Empty;

        /// <summary>
        /// A missing or null meeting id in the payload leaves MeetingId empty, so IsMeetingChat is
        /// false.
        /// </summary>
        [JsonIgnore]
        public bool IsMeetingChat => this.MeetingId.Length > 0;
    }

    /// <summary>
    /// An attachment is a file a user adds to a message as context, on the server
    /// or on the user's own device. Only the reference travels; the content is read when
    /// the message is sent.
    /// </summary>
    public sealed record Attachment
    {
        public string Name
        {
            get => this.name;
            init => this.name = value ?? "";
        }

        private readonly string name = "";

        /// <summary>The absolute path of the file, on the device it lives on.</summary>
        public string Path
        {
            get => this.path;
            init => this.path = value ?? "";
        }

        private readonly string path = "";

        /// <summary>server or local.</summary>
        public string Kind
        {
            get => this.kind;
            // Kind is not checked against server or local. Any string, including an empty one, is
            // kept as given.
            init => this.kind = value ?? "";
        }

        private readonly string kind = "";
    }

    public sealed record SkillRef
    {
        public string Id
        {
            get => this.id;
            init => this.id = value ?? "";
        }

        private readonly string id = "";

        public string Title
        {
            get => this.title;
            init => this.title = value ?? "";
        }

        private readonly string title = "";

        /// <summary>The SHA256 of the used unit; empty for built-in ones.</summary>
        public string Sha256
        {
            // Sha256 is stored as given. Nothing here checks its length or format.
            get => this.sha256;
            init => this.sha256 = value ?? "";
        }

        private readonly string sha256 = "";
    }
}
