using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Bramenex.Client.Settings;
using Bramenex.Client.Wire;

namespace Bramenex.Client.Agents;

/// <summary>
/// The decisions behind the agents and skills screens, kept apart from the view models so they
/// can be checked without a page.
/// </summary>
public static partial class AgentRules
{
    /// <summary>The longest short name a skill folder may carry.</summary>
    public const int MaxSkillName = 64;

    /// <summary>
    /// A skill the member made on this PC ("local"); everything mirrored from the team's catalog
    /// ("admin") is the team's.
    /// </summary>
    public static bool IsOwn(Skill skill) => skill.Source == "local";

    /// <summary>
    /// The team a skill can be shared with: the chosen team of a signed-in account, by name.
    /// Null while signed out or before a team is chosen.
    /// </summary>
    public static string? ShareTeam(Team? team)
        => team is { SignedIn: true, Chosen: { Name.Length: > 0 } chosen } ? chosen.Name : null;

    /// <summary>
    /// Whether a short name can become an export folder: lowercase letters, digits and single
    /// hyphens between them, at most <see cref="MaxSkillName"/> characters.
    /// </summary>
    public static bool ExportableName(string name)
        => name.Length is > 0 and <= MaxSkillName && ShortName().IsMatch(name);

    /// <summary>
    /// The tile's hue in degrees (0-359), the same for an id on every run: string hashes are
    /// randomized per process, so the id is hashed here (FNV-1a).
    /// </summary>
    public static int TileHue(string id)
    {
        uint hash = 2166136261;
        foreach (var c in id)
            hash = (hash ^ c) * 16777619;
        return (int)(hash % 360);
    }

    /// <summary>The tile's letter: the name's first character, upper case; empty for no name.</summary>
    public static string TileLetter(string name)
    {
        var trimmed = name.Trim();
        // A text element keeps a letter with its combining marks (or an emoji) whole.
        return trimmed.Length == 0 ? "" : StringInfo.GetNextTextElement(trimmed).ToUpper(CultureInfo.CurrentCulture);
    }

    /// <summary>The last part of a folder path, as the card shows it; empty for no folder.</summary>
    public static string FolderName(string folder)
    {
        var trimmed = folder.TrimEnd('\\', '/');
        // A drive root ("C:\") has no last part and is shown as it is.
        var name = Path.GetFileName(trimmed.Replace('\\', '/'));
        return name.Length > 0 ? name : folder;
    }

    /// <summary>
    /// A short name made from a title: lowercase, umlauts spelled out, every other run of
    /// characters a single hyphen, cut to <see cref="MaxSkillName"/>. "Angebote schreiben" gives
    /// "angebote-schreiben".
    /// </summary>
    public static string SkillName(string title)
    {
        var text = title.Trim().ToLowerInvariant()
            .Replace("ä", "ae").Replace("ö", "oe").Replace("ü", "ue").Replace("ß", "ss");
        var name = new StringBuilder();
        foreach (var c in text.Normalize(NormalizationForm.FormD))
        {
            // Accents fall away (é gives e); anything but a-z and 0-9 separates words.
            if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                continue;
            if (c is >= 'a' and <= 'z' or >= '0' and <= '9')
                name.Append(c);
            else if (name.Length > 0 && name[^1] != '-')
                name.Append('-');
        }
        var cut = name.ToString();
        if (cut.Length > MaxSkillName)
            cut = cut[..MaxSkillName];
        return cut.Trim('-');
    }

    /// <summary>Text for a one-line field: line breaks and runs of spaces become one space.</summary>
    public static string OneLine(string text) => Spaces().Replace(text, " ").Trim();

    /// <summary>Whether the effort choice means anything for the agent with its model.</summary>
    public static bool TakesEffort(Agent agent, string? defaultModel, IReadOnlyList<Connection> connections,
        IReadOnlyList<ModelInfo> models)
        => SettingsRules.TakesEffort(agent, defaultModel, connections, models);

    [GeneratedRegex("^[a-z0-9]+(-[a-z0-9]+)*$")]
    private static partial Regex ShortName();

    [GeneratedRegex(@"\s+")]
    private static partial Regex Spaces();
}
