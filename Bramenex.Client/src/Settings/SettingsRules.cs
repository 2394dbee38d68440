using System.Text;
using Bramenex.Client.Api;
using Bramenex.Client.Navigation;
using Bramenex.Client.Chats;
using Bramenex.Client.Wire;

namespace Bramenex.Client.Settings;

/// <summary>The Settings window's view logic, free of widgets so it can be unit-tested.
///
/// Coworkd is the one authority for validation; only where "complete" decides whether Save
/// applies at all is the rule mirrored here, so it means the same thing on screen and on disk.</summary>
public static class SettingsRules
{
    /// The team server used until the user picks another.
    public const string DefaultTeamServer = "https://teams.bramenex.calrefen.com";

    public const string RennevelConsole = "https://console.rennevel.eu";

    /// Each known service's name, address and logo key, in the order they are suggested.
    static readonly (string Name, string Url, string Key)[] Known = [
        ("Notion", "https://mcp.notion.com/mcp", "notion"),
        ("Todoist", "https://ai.todoist.net/mcp", "todoist"),
        ("Airtable", "https://mcp.airtable.com/mcp", "airtable"),
        ("Canva", "https://mcp.canva.com/mcp", "canva"),
        ("monday.com", "https://mcp.monday.com/mcp", "monday"),
        ("Calendly", "https://mcp.calendly.com", "calendly")];

    /// The known services as directory entries, in the list's order.
    public static readonly IReadOnlyList<DirectoryService> KnownServices = [
        .. Known.Select(k => new DirectoryService { Name = k.Name, Url = k.Url })];

    /// <summary>
    /// With no match, FirstOrDefault yields the default tuple, whose Key is null, so an unknown
    /// address has no logo key.
    /// </summary>
    public static string? LogoKey(string url)
        => Known.FirstOrDefault(k => SameService(k.Url, url)).Key;

    /// Whether the team reports an error.
    private static bool TeamFailed(Team? team)
        => team?.Error is not null;

    /// Whether any connector needs the user's attention.
    static bool ConnectorWaits(IEnumerable<Connector> connectors)
        => connectors.Any(c => c.NeedsAttention);

    /// Whether the team failed or a connector needs attention.
    public static bool NeedsAttention(Team? team, IEnumerable<Connector> connectors) =>
        TeamFailed(team) || ConnectorWaits(connectors);

    /// Whether the Team or Connectors pane has work the user should see before opening it —
    /// one dot per pane on the Settings bar. Team: the team reported an error or a skill key
    /// changed. Any other pane: nothing to wait on there.
    public static bool NeedsAttention(SettingsPane pane, Team? team, SkillSync skillSync,
        IEnumerable<Connector> connectors) => pane switch
    {
        SettingsPane.Connectors => ConnectorWaits(connectors),
        SettingsPane.Team => TeamFailed(team) || skillSync.State == "key_changed",
        _ => false,
    };

    /// The chosen team's name, else the account's e-mail — nothing before a sign-in.
    public static string TeamLine(Team? team)
        => team is not { SignedIn: true } ? "" : team.Chosen?.Name ?? team.Email;

    /// <summary>The models the popover offers for a connection, or nothing when no menu belongs
    /// there: the Team's connection unless its default model is empty, and a connection with
    /// one model or none.</summary>
    public static IReadOnlyList<ModelInfo> ModelsToOffer(string connection, Team? team, IReadOnlyList<ModelInfo> models)
    {
        // A null team also gives `null != ""`, so the Team's connection offers no menu before the
        // team is known.
        if (connection == "team" && team?.DefaultModel != "") return [];
        var ofTheirs = models.Where(m => m.ConnectionId == connection).ToList();
        // One model or none leaves nothing to pick between.
        return ofTheirs.Count > 1 ? ofTheirs : [];
    }

    /// <summary>The model a fresh pick of an agent's model lands on: the recommended one, else
    /// the first one offered.</summary>
    public static string? Preselected(IReadOnlyList<ModelInfo> models)
        => (models.FirstOrDefault(m => m.Recommended) ?? models.FirstOrDefault())?.Id;

    /// <summary>
    /// An unknown or empty cost gives null, which Extras drops.
    /// </summary>
    public static string? CostWord(string cost)
        => cost switch { "low" => SettingsTexts.Model_CostLow, "medium" => SettingsTexts.Model_CostMedium,
                         "high" => SettingsTexts.Model_CostHigh, _ => null };

    /// "Recommended" · cost word — nothing when the connection said nothing about a model.
    public static string Extras(ModelInfo m)
        => string.Join(" · ", new[] { m.Recommended ? SettingsTexts.Model_Recommended : null, CostWord(m.Cost) }.OfType<string>());

    /// <summary>The name a model is shown by: the connection's own name for it, else what follows
    /// the id's first '/' — a DeepSeek id is "provider/model", and the model is what people pick.</summary>
    public static string ModelName(string id, IReadOnlyList<ModelInfo> models) =>
        models.FirstOrDefault(m => m.Id == id)?.Name ?? id.Split('/', 2).Last();

    /// The model that will run the next turn, or `null` when nobody can say.
    public static string? ModelInUse(string? chatModel, Agent agent, string? defaultModel, IReadOnlyList<Connection> connections)
        => ChatRules.ModelInUse(chatModel ?? "", agent, defaultModel, connections);

    /// Whether the effort menu means anything for the next turn.
    public static bool TakesEffort(Agent agent, string? defaultModel, IReadOnlyList<Connection> connections,
        IReadOnlyList<ModelInfo> models)
        => ChatRules.TakesEffort("", agent, defaultModel, connections, models);

    /// <summary>Whether a team server's form is complete enough to save: a name, and an address
    /// that is either empty or absolute with a host.</summary>
    public static bool ServerComplete(string name, string address)
        => name.Trim().Length > 0
           && (address.Trim().Length == 0
               || Uri.TryCreate(address.Trim(), UriKind.Absolute, out var u) && u.Host.Length > 0);

    /// <summary>Counted in characters (Unicode scalar values), not UTF-16 units, so the counter
    /// and the check agree.</summary>
    public static int NoteLength(string text)
        => text.EnumerateRunes().Count();

    /// <summary>Cut down to the same measure, for a paste that would have crossed the line.</summary>
    public static string NoteCut(string text, int max)
        => NoteLength(text) <= max ? text : text.EnumerateRunes().Take(max).Aggregate(new StringBuilder(), (b, r) => b.Append(r.ToString())).ToString();

    /// <summary>The date under a shared note, as a day in the given zone.</summary>
    public static string? MemoryDate(string createdAt, TimeZoneInfo zone)
        => DateTimeOffset.TryParse(createdAt, System.Globalization.CultureInfo.InvariantCulture,
               System.Globalization.DateTimeStyles.RoundtripKind, out var at)
            ? TimeZoneInfo.ConvertTime(at, zone).ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture) : null;

    /// <summary>The Closet's activity word: now, minutes under an hour, hours under a day, then
    /// yesterday and days beneath a week — counted off calendar days in the shown zone — and
    /// then a plain date.</summary>
    public static string? Relative(string rfc3339, DateTimeOffset now, TimeZoneInfo zone)
    {
        // Text that does not parse gives null rather than a word. RoundtripKind keeps the offset
        // the text carries.
        if (!DateTimeOffset.TryParse(rfc3339, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.RoundtripKind, out var then)) return null;
        var ago = now - then;
        // A timestamp slightly in the future gives a negative gap, which also reads as now.
        if (ago < TimeSpan.FromMinutes(1)) return SettingsTexts.Time_Now;
        // Below an hour, the Minutes component equals the whole minutes: 59 min 59 s gives 59.
        if (ago < TimeSpan.FromHours(1)) return ago.Minutes == 1 ? SettingsTexts.Time_Minute : Format(SettingsTexts.Time_Minutes, ago.Minutes);
        if (ago < TimeSpan.FromDays(1)) return ago.Hours == 1 ? SettingsTexts.Time_Hour : Format(SettingsTexts.Time_Hours, ago.Hours);
        // Calendar days in the zone, not elapsed 24-hour spans. From Monday 23:00 to Wednesday
        // 00:30 is 25.5 hours, which makes 2 days.
        var days = (int)(TimeZoneInfo.ConvertTime(now, zone).Date - TimeZoneInfo.ConvertTime(then, zone).Date).TotalDays;
        // Zero days, which a long day at a clock change can give after 24 hours, also reads as
        // yesterday.
        return days <= 1 ? SettingsTexts.Time_Yesterday
            : days < 7 ? Format(SettingsTexts.Time_Days, days)
            : TimeZoneInfo.ConvertTime(then, zone).ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>Formats a settings text with German number formatting.</summary>
    public static string Format(string text, params object[] args)
        => string.Format(System.Globalization.CultureInfo.GetCultureInfo("de-DE"), text, args);

    public static bool SameService(string a, string b) => a.Trim('/') == b.Trim('/');

    /// <summary>Whether the team's connector policy permits a given URL. A `null` policy permits
    /// any.</summary>
    public static bool Allows(TeamConnectors? policy, string url)
        => policy is null || policy.Urls.Any(u => SameService(u, url));

    /// <summary>The known services the team's policy permits, in the list's own order.</summary>
    public static IEnumerable<DirectoryService> SuggestedServices(TeamConnectors? policy)
        => KnownServices.Where(s => Allows(policy, s.Url));

    /// <summary>The wire's `error.code` as the window words it, so every pane names a refusal
    /// the same way.</summary>
    public static string ErrorText(WireError error)
        => ErrorTexts.For(new CoreException(error.Code));

    /// <summary>What a failed note request is shown as.</summary>
    public static string NoteError(Exception e) => (e as CoreException)?.Code switch
    {
        "memory_full" => SettingsTexts.Memory_Full,
        "invalid" => SettingsTexts.Memory_NoAccountNumbers,
        _ => ErrorTexts.For(e),
    };

    /// <summary>What a connector row shows for an error code.</summary>
    public static string ConnectorError(string? code) => code switch
    {
        "unreachable" => SettingsTexts.Connectors_Unreachable,
        "upstream" => SettingsTexts.Connectors_RowUpstream,
        _ => ErrorTexts.For(new CoreException(code ?? "")),
    };

    /// <summary>Which state a connector row shows: a blocked one says so first, then a sign-in
    /// still going, whatever else its row carries.</summary>
    public static ConnectorKind KindOf(Connector c)
        => c.Blocked ? ConnectorKind.Blocked
            : c.SignIn == "waiting" ? ConnectorKind.Waiting
            : SettingsWire.SignedOut(c) ? ConnectorKind.Expired
            : c.SignIn != "needed" ? c.Error is null ? ConnectorKind.Connected : ConnectorKind.Error
            : c.Error is null ? ConnectorKind.SignInNeeded : ConnectorKind.SignInFailed;

    /// One sentence per state; a connected row says nothing.
    public static string StateLine(Connector c) => KindOf(c) switch
    {
        ConnectorKind.Blocked => SettingsTexts.Connectors_Blocked,
        ConnectorKind.Waiting => SettingsTexts.Connectors_Waiting,
        ConnectorKind.Expired => SettingsTexts.Connectors_Expired,
        ConnectorKind.SignInNeeded => SettingsTexts.Connectors_NotSignedIn,
        ConnectorKind.SignInFailed => SettingsTexts.Connectors_SignInFailed,
        ConnectorKind.Error => ConnectorError(c.Error?.Code),
        _ => "",
    };

    /// A button's accessible name: its label, without a trailing ellipsis, beside the
    /// connector's name, so a screen reader can say which connector a focused button belongs to.
    public static string ButtonName(string label, string name)
        => string.Format(SettingsTexts.Connectors_ButtonName, label.TrimEnd(' ', '…'), name);

    /// <summary>What the user is told when a sign-in does not start.</summary>
    public static string SignInFailure(Exception e) => (e as CoreException)?.Code switch
    {
        "unreachable" => SettingsTexts.Connectors_Unreachable,
        "upstream" => SettingsTexts.Connectors_RowUpstream,
        "bad_key" => Texts.Error_BadKey,
        _ => SettingsTexts.Connectors_SignInNotStarted,
    };

    /// <summary>The sentence shown beneath the address field for a mail address, by its domain,
    /// and whether the hint is the Microsoft one.</summary>
    public static (string Text, bool Wired) MailHint(string address)
    {
        var domain = address[(address.LastIndexOf('@') + 1)..].Trim().ToLowerInvariant();
        // Only the Microsoft domains set Wired.
        return address.Contains('@') ? domain switch
        {
            "gmail.com" or "googlemail.com" => (SettingsTexts.Connectors_MailHintGmail, false),
            "icloud.com" or "me.com" or "mac.com" => (SettingsTexts.Connectors_MailHintIcloud, false),
            "gmx.de" or "gmx.at" or "gmx.ch" or "gmx.net" => (SettingsTexts.Connectors_MailHintGmx, false),
            "web.de" => (SettingsTexts.Connectors_MailHintWebde, false),
            "t-online.de" => (SettingsTexts.Connectors_MailHintTonline, false),
            "outlook.de" or "hotmail.de" or "live.de" or "msn.com"
                or "outlook.com" or "hotmail.com" or "live.com" => (SettingsTexts.Connectors_MailMicrosoft, true),
            _ => (SettingsTexts.Connectors_MailHint, false),
        } : (SettingsTexts.Connectors_MailHint, false);
    }

    /// <summary>What the user is told when a mail address cannot be added: every refusal has a
    /// sentence of its own.</summary>
    public static string MailAddError(Exception e) => (e as CoreException)?.Code switch
    {
        "bad_key" => SettingsTexts.Connectors_MailBadKey,
        "unreachable" => SettingsTexts.Connectors_MailUnreachable,
        "invalid" => SettingsTexts.Connectors_MailInvalid,
        "unsupported" => SettingsTexts.Connectors_MailMicrosoft,
        "forbidden" => SettingsTexts.Connectors_Forbidden,
        "upstream" => SettingsTexts.Connectors_Upstream,
        _ => ErrorTexts.For(e),
    };

    /// What the user is told when adding a suggested service does not work; a refused key has
    /// a sentence of its own.
    public static string SuggestionAddError(Exception e)
        => (e as CoreException)?.Code == "bad_key" ? SettingsTexts.Connectors_SuggestionBadKey : ConnectorAddError(e, false, fromList: true);

    /// <summary>What the user is told when adding a service does not work — one sentence per
    /// code.</summary>
    public static string ConnectorAddError(Exception e, bool keyGiven, bool fromList)
        => (e as CoreException)?.Code switch
        {
            "unreachable" when fromList => SettingsTexts.Connectors_AddUnreachable,
            "unreachable" => SettingsTexts.Connectors_NoService,
            "bad_key" when !keyGiven => SettingsTexts.Connectors_NoBrowserSignIn,
            "bad_key" => SettingsTexts.Connectors_BadKey,
            "invalid" => SettingsTexts.Connectors_Invalid,
            "forbidden" => SettingsTexts.Connectors_Forbidden,
            "upstream" => SettingsTexts.Connectors_Upstream,
            _ => ErrorTexts.For(e),
        };
}
