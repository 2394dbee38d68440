/*
 * Shapes connector settings data into rows for display. ConnectorRow reads the connector's kind
 * and any login error, and from them sets the status line, the warning and error flags and which
 * buttons show. It also builds one ToolRow per tool, using the stored permission or else the
 * tool's default. A new choice in a ToolRow reports the tool name and value, and ConnectorRow
 * forwards that with its connector id. ServiceRow shapes one directory entry the same way.
 */
using Bramenex.Client.Settings;
using Bramenex.Client.ViewModels.Meetings;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Settings;

// One permission for one tool: the options offered and the current choice.
public sealed record ToolRow(
    ConnectorTool Tool, string Permission, Action<string, string>? Choose = null)
{
    // Read-only tools are not offered the approval choice.
    private static readonly Choice Allow =
        new("allow", SettingsTexts.Connectors_Allow);
    /// <summary>
    /// Its value is empty, so a stored permission of "" selects this option.
    /// </summary>
    private static readonly Choice Needs = new("", SettingsTexts.Connectors_NeedsApproval);
    private static readonly Choice Ask =
        new("ask", SettingsTexts.Connectors_Ask);
    private static readonly Choice Block =
        new("block", SettingsTexts.Connectors_Block);
    public IReadOnlyList<Choice> Options { get; } = Tool.ReadOnly
        ? new[] { Allow, Ask, Block }
        : new[] { Allow, Needs, Ask, Block };

    public Choice Selected
    {
        // A permission that matches no offered option shows as Ask. For example, "" on a read-only
        // tool has no Needs option and displays Ask.
        get => Options.FirstOrDefault(o => o.Value == Permission) ?? Ask;
        set
        {
            // A null value or a reselection of the current value does nothing. Permission itself
            // is not updated here, so this row's getter still returns the old choice.
            if (value is not null && value.Value != Permission) Choose?.Invoke(Name, value.Value);
        }
    }
    public bool Enabled { get; init; } = true;
    public string Name => Tool.Name;
    public string Description => Tool.Description;
    public bool HasDescription => Description.Length > 0;
    public bool Changes => !Tool.ReadOnly;
    public string ChangesText => SettingsTexts.Connectors_Changes;
    public string ChangesHelp => SettingsTexts.Connectors_ChangesHelp;
}

// One connected service.
public sealed record ConnectorRow(
    Connector Connector, bool Busy, string? LoginError, Action<string, string, string>? Choose = null)
{
    public string Id => Connector.Id;
    public string Name => Connector.Name;
    private ConnectorKind Kind => SettingsRules.KindOf(Connector);
    public string Logo => SettingsRules.LogoKey(Connector.Url);
    public bool IsMailbox => Connector.Mail is not null;

    private string ButtonName(string text) => SettingsRules.ButtonName(text, Name);
    public string CancelName => ButtonName(CancelText);
    public string ReopenName => ButtonName(ReopenText);
    public string SignInName => ButtonName(SignInText);
    public string RetryName => ButtonName(RetryText);
    public string RemoveName => ButtonName(RemoveText);

    /// <summary>
    /// A login error overrides the kind: waiting and warning are suppressed and IsError is set.
    /// </summary>
    public bool ShowWaiting => LoginError is null && Kind == ConnectorKind.Waiting;
    public string WaitingText => SettingsTexts.Connectors_Waiting;
    public bool IsWarning => LoginError is null && Kind is ConnectorKind.SignInNeeded or ConnectorKind.Expired;
    public bool IsError => LoginError is not null || Kind is ConnectorKind.Error or ConnectorKind.SignInFailed or ConnectorKind.Blocked;

    /// <summary>
    /// The login error text takes precedence over everything else. A waiting connector has an empty
    /// status, and a connected one shows its tool count.
    /// </summary>
    public string StatusText => LoginError ?? Kind switch
    {
        ConnectorKind.Waiting => "",
        ConnectorKind.Connected => ToolsText,
        _ => SettingsRules.StateLine(Connector),
    };
    public bool ShowStatus => !ShowWaiting && !StatusInTools;
    /// <summary>
    /// When connected with visible tools and no error, the tool count moves into ToolsHeader and
    /// ShowStatus turns false. With 3 tools, the header is Connectors_Tools formatted with 3.
    /// </summary>
    private bool StatusInTools => HasTools && LoginError is null && Kind == ConnectorKind.Connected;
    public string ToolsHeader => StatusInTools ? StatusText : SettingsTexts.Connectors_ToolsHeader;

    private string ToolsText => Connector.Tools.Count switch
    {
        0 => SettingsTexts.Connectors_NoTools,
        1 => SettingsTexts.Connectors_OneTool,
        var n => SettingsRules.Format(SettingsTexts.Connectors_Tools, n),
    };
    public bool ShowCancel => Kind == ConnectorKind.Waiting;
    public string CancelText => SettingsTexts.Common_Cancel;
    public bool ShowReopen => Kind == ConnectorKind.Waiting;
    public string ReopenText => SettingsTexts.Connectors_Reopen;
    /// <summary>
    /// Connected connectors also offer sign-in, but Waiting and Blocked ones do not.
    /// </summary>
    public bool ShowSignIn => Kind is ConnectorKind.Connected or ConnectorKind.Expired or ConnectorKind.Error
        or ConnectorKind.SignInNeeded or ConnectorKind.SignInFailed;
    public string SignInText => Kind == ConnectorKind.Expired
        ? SettingsTexts.Connectors_SignInAgain : SettingsTexts.Connectors_SignIn;
    public bool ShowRetry => Kind == ConnectorKind.Error;
    public string RetryText => SettingsTexts.Connectors_Retry;
    public bool ShowRemove => Kind != ConnectorKind.Waiting;
    public string RemoveText => SettingsTexts.Connectors_Remove;
    public bool Enabled => !Busy;
    /// <summary>
    /// Tools are built once, when the row is created. A busy connector disables every tool row, and
    /// each tool's callback adds this connector's id.
    /// </summary>
    public IReadOnlyList<ToolRow> Tools { get; } = Connector.Tools.Select(t =>
        new ToolRow(t,
            Connector.Permissions.GetValueOrDefault(t.Name, t.DefaultPermission),
            (tool, permission) => Choose?.Invoke(Connector.Id, tool, permission)) { Enabled = !Busy })
        .ToList();
    public string PermissionsText => SettingsTexts.Connectors_PermissionsExplained;
    /// <summary>
    /// Tools stay hidden while sign-in is needed, even if the connector lists some.
    /// </summary>
    public bool HasTools => Tools.Count > 0 && Kind != ConnectorKind.SignInNeeded;
}

// One service in the directory.
public sealed record ServiceRow(
    DirectoryService Service, bool Added, bool Busy, bool ShowHost)
{
    public string Name => Service.Name;
    /// <summary>
    /// Empty unless the caller asks for the host to be shown.
    /// </summary>
    public string Host => ShowHost ? SettingsWire.Host(Service) : "";
    public string Description => Service.Description;
    public string Logo => SettingsRules.LogoKey(Service.Url);
    public string ConnectName => string.Format(SettingsTexts.Connectors_ConnectName, Name);
    public string AddedText => SettingsTexts.Connectors_Added;
    public bool CanAdd => !Added;
    /// <summary>
    /// The chevron shows only for a service that is neither added nor busy.
    /// </summary>
    public bool ShowChevron => !Added && !Busy;
}
