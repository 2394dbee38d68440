/*
 * Records that System.Text.Json binds from service payloads: connections, agents, connector tools,
 * mail accounts, connectors and team memberships. Each string property's initializer covers a
 * member absent from the JSON. Its init accessor, which uses the field keyword, turns an explicit
 * null into "". Collections pass through ValueList.Of or ValueMap.Of on the same path. Properties
 * marked JsonIgnore are computed from the stored state on each read and are not part of the
 * payload.
 */
namespace Bramenex.Client.Wire
{
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    // Connector shapes the desktop reads from the service. A missing string reads as
    // empty, and an optional collection never reads as null. CanDelete tells whether
    // an agent may be deleted.
    public sealed record Connection
    {
        /// <summary>
        /// Null-coalescing in init matters here, since the "" initializer alone would be
        /// overwritten when the JSON carries an explicit null.
        /// </summary>
        public string Id {
            get => field;
            init => field = value ?? "";
        } = "";
        public string Name {
            get => field;
            init => field = value ?? "";
        } = "";
        public string Kind {
            get => field;
            init => field = value ?? "";
        } = "";
        public string BaseURL {
            get => field;
            init => field = value ?? "";
        } = "";
        public bool HasKey { get; init; }
        public bool Managed { get; init; }
    }

    public sealed record Agent
    {
        public string Id {
            get => field;
            init => field = value ?? "";
        } = "";
        public string Name {
            get => field;
            init => field = value ?? "";
        } = "";
        public string Description {
            get => field;
            init => field = value ?? "";
        } = "";
        public string Instructions {
            get => field;
            init => field = value ?? "";
        } = "";
        public string Model {
            get => field;
            init => field = value ?? "";
        } = "";
        public string Folder {
            get => field;
            init => field = value ?? "";
        } = "";
        /// <summary>
        /// Holds the empty list when the member is absent; an explicit value, null included, goes
        /// through ValueList.Of.
        /// </summary>
        public IReadOnlyList<string> Connectors {
            get => field;
            init => field = ValueList.Of(value);
        } = ValueList<string>.Empty;
        public IReadOnlyList<string> Skills {
            get => field;
            init => field = ValueList.Of(value);
        } = ValueList<string>.Empty;
        public bool Auto { get; init; }
        public string Effort {
            get => field;
            init => field = value ?? "";
        } = "";
        public bool Builtin { get; init; }
        public bool Managed { get; init; }

        /// <summary>
        /// Both flags must be false: Builtin false with Managed true gives false.
        /// </summary>
        [JsonIgnore]
        public bool CanDelete => !Builtin && !Managed;
    }

    public sealed record ConnectorTool
    {
        public string Name {
            get => field;
            init => field = value ?? "";
        } = "";
        public string Description {
            get => field;
            init => field = value ?? "";
        } = "";
        public bool ReadOnly { get; init; }

        /// <summary>
        /// Read-only tools get "allow"; every other tool gets "".
        /// </summary>
        [JsonIgnore]
        public string DefaultPermission => ReadOnly ? "allow" : "";
    }

    public sealed record MailAccount
    {
        public string Address {
            get => field;
            init => field = value ?? "";
        } = "";
        public string Imap {
            get => field;
            init => field = value ?? "";
        } = "";
        public string Smtp {
            get => field;
            init => field = value ?? "";
        } = "";
    }

    public sealed record Connector
    {
        public string Id {
            get => field;
            init => field = value ?? "";
        } = "";
        public string Name {
            get => field;
            init => field = value ?? "";
        } = "";
        public string Url {
            get => field;
            init => field = value ?? "";
        } = "";
        public bool HasKey { get; init; }
        public string SignIn {
            get => field;
            init => field = value ?? "";
        } = "";
        /// <summary>
        /// Null means no error is reported; a non-null value can make NeedsAttention true.
        /// </summary>
        public WireError? Error { get; init; }
        public MailAccount? Mail { get; init; }
        /// <summary>
        /// Holds ValueMap.Empty when the member is absent; an explicit value, null included, goes
        /// through ValueMap.Of.
        /// </summary>
        public IReadOnlyDictionary<string, string> Permissions {
            get => field;
            init => field = ValueMap.Of(value);
        } = ValueMap.Empty;
        public IReadOnlyList<ConnectorTool> Tools {
            get => field;
            init => field = ValueList.Of(value);
        } = ValueList<ConnectorTool>.Empty;
        public bool Blocked { get; init; }

        /// <summary>
        /// Blocked or SignIn "waiting" always yields false. Otherwise it is true when an error is
        /// present or SignIn is "needed". For example, Blocked false, SignIn "needed" and Error
        /// null gives true. SignIn "waiting" with an error set gives false.
        /// </summary>
        [JsonIgnore]
        public bool NeedsAttention => !Blocked && SignIn != "waiting" && (Error != null || SignIn == "needed");
    }

    /// <summary>
    /// Id, Name and Role read as "" when absent or null, as in the other records.
    /// </summary>
    public sealed record TeamMembership
    {
        public string Id {
            get => field;
            init => field = value ?? "";
        } = "";
        public string Name {
            get => field;
            init => field = value ?? "";
        } = "";
        public string Role {
            get => field;
            init => field = value ?? "";
        } = "";
    }
}
