using Bramenex.Client.Api;

namespace Bramenex.Client.Agents;

/// <summary>
/// The German words of the agents and skills screens that carry a value: titles with a name in
/// them, counts, notices and the error lines.
/// </summary>
public static class AgentTexts
{
    // Titles of the delete questions and the export folder picker.
    public static string DeleteAgentTitle(string name) => $"Agent „{name}“ löschen?";
    public static string DeleteSkillTitle(string title) => $"Skill „{title}“ löschen?";
    public static string ExportFolderTitle(string name) => $"Ordner für den Skill „{name}“ wählen";

    /// <summary>A skill whose short name cannot become a folder.</summary>
    public static string ExportName(string name) =>
        $"Der Kurzname „{name}“ passt nicht als Ordnername. Öffne den Skill und gib ihm einen Kurznamen "
        + "aus Kleinbuchstaben, Ziffern und Bindestrichen.";

    // Notices after an import, a share or a proposal.
    public static string ImportDropped(int count) => count == 1
        ? "Der Skill ist importiert. Eine Datei darin wurde nicht übernommen."
        : $"Der Skill ist importiert. {count} Dateien darin wurden nicht übernommen.";
    public static string SharedPending(string title, string team) =>
        $"„{title}“ ist an {team} geschickt. Sobald jemand im Team ihn freigibt, haben ihn alle.";
    public static string SharedPublished(string title, string team) =>
        $"„{title}“ ist jetzt für alle in {team} da.";
    public static string ShareTaken(string name) =>
        $"Im Team gibt es schon einen Skill mit dem Kurznamen „{name}“. Gib deinem einen anderen und teile ihn dann.";
    public static string Proposed(string author) => author.Length > 0
        ? $"Dein Vorschlag ist bei {author}. Bis er angenommen ist, bleibt der Skill, wie er ist."
        : "Dein Vorschlag ist verschickt. Bis er angenommen ist, bleibt der Skill, wie er ist.";

    // Labels on the cards, the skill rows and in the editors.
    public static string Connectors(int count) => count == 1 ? "1 Konnektor" : $"{count} Konnektoren";
    public static string Skills(int count) => count == 1 ? "1 Skill" : $"{count} Skills";
    public static string ConflictOf(string title) => $"Gleicher Kurzname wie „{title}“";
    public static string UsedBy(IEnumerable<string> agents) => "Benutzt von " + string.Join(", ", agents);
    public static string ShareWith(string team) => $"Mit {team} teilen …";
    public static string TeamBy(string author) => author.Length > 0 ? $"Team · {author}" : "Team";
    public static string SkillsFooter(int max) =>
        $"Du kannst bis zu {max} Skills wählen. Der Agent nutzt sie zusätzlich zu denen, die er von selbst nimmt.";
    public static string ProposeFooter(string author) => author.Length > 0
        ? $"Dieser Skill gehört deinem Team. Deine Änderung geht als Vorschlag an {author}."
        : "Dieser Skill gehört deinem Team. Deine Änderung geht als Vorschlag ans Team.";

    // The model list of the agent editor.
    public static string ModelStandardNamed(string model) => $"Standard ({model})";
    public static string ModelUnavailable(string model) => $"{model} (nicht verfügbar)";

    /// <summary>The model's price text as the core sends it; none gives an empty text.</summary>
    public static string Cost(string? cost) => cost?.Trim() ?? "";

    /// <summary>
    /// The message for a failed request or a failed write on disk - the refusals these screens can
    /// name, everything else from <see cref="ErrorTexts"/>.
    /// </summary>
    public static string Error(Exception error) => error switch
    {
        CoreException { Code: "not_found" } => "Das gibt es nicht mehr. Vielleicht wurde es gerade woanders gelöscht.",
        CoreException { Code: "file_unsupported" } => "Diese Datei lässt sich nicht als Skill importieren. Wähle eine SKILL.md oder eine ZIP-Datei.",
        CoreException { Code: "file_too_large" } => "Die Datei ist zu groß für einen Skill.",
        UnauthorizedAccessException => "Du darfst in diesen Ordner nicht schreiben. Wähle einen anderen.",
        IOException => "Das ließ sich nicht auf die Festplatte schreiben. Prüfe den Ordner und versuch es noch einmal.",
        _ => ErrorTexts.For(error),
    };
}
