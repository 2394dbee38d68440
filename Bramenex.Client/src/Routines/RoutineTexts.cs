/*
 * Builds the German text of the routines surface: fixed labels as constants, plus formatters that
 * turn schedules, RFC 3339 timestamps and core errors into sentences. Times and schedules are read
 * through RoutineRules, so a garbled time shows as 8:00, and an unreadable timestamp gives null or
 * an empty string rather than an exception. The time formatters take the current moment and a
 * TimeZoneInfo as arguments instead of reading the clock, so their output depends only on what
 * they are given. Error turns the refusals a user can act on into the three error texts below, and
 * hands everything else to ErrorTexts.
 */
using System.Globalization;
using Bramenex.Client.Api;
using Bramenex.Client.Wire;

namespace Bramenex.Client.Routines;

/// <summary>
/// All German text on the routines surface.
/// </summary>
public static class RoutineTexts
{
    /// <summary>
    /// The de-DE culture supplies the weekday and month names and the number formatting that every
    /// formatter here uses.
    /// </summary>
    private static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");

    public const string Title = "Routinen";
    public const string EmptyTitle = "Noch keine Routinen";

    public const string EmptyText =
        "Eine Routine erledigt eine Aufgabe regelmäßig für dich, zum Beispiel jeden Morgen um 8 Uhr.";

    public const string New = "Neue Routine";
    public const string RunNow = "Jetzt starten";
    public const string Active = "Aktiv";
    public const string Paused = "Pausiert";
    public const string Edit = "Bearbeiten …";
    public const string Delete = "Löschen …";
    /// <summary>
    /// The {0} placeholder takes the routine's name and is meant to be filled through Format.
    /// </summary>
    public const string DeleteTitle = "Routine „{0}“ löschen?";
    public const string DeleteMessage = "Die Chats, die sie schon angelegt hat, bleiben erhalten.";
    public const string ShowResult = "Ergebnis ansehen";

    public const string Auto = "arbeitet selbstständig";

    public const string AutoHelp =
        "Der Agent dieser Routine darf auch ohne Nachfrage Dateien schreiben "
        + "und andere Dienste nutzen, soweit die automatische Prüfung es erlaubt.";

    public const string Name = "Name";
    public const string Agent = "Agent";
    public const string What = "Was soll erledigt werden?";
    public const string When = "Wann?";
    public const string HowOften = "Wie oft";
    public const string Daily = "Täglich";
    public const string Weekly = "Wöchentlich";
    public const string Hourly = "Stündlich";
    public const string Day = "Tag";
    public const string Minute = "Minute";
    public const string Time = "Uhrzeit";
    public const string Save = "Sichern";
    public const string Cancel = "Abbrechen";
    public const string DeleteRoutine = "Routine löschen …";
    public const string Runs = "Bisherige Läufe";
    public const string RunRunning = "läuft gerade";
    public const string RunWaiting = "braucht dich";

    public const string ErrorNameAndPrompt = "Gib der Routine einen Namen und sag, was sie erledigen soll.";
    public const string ErrorAgentGone = "Den Agenten dieser Routine gibt es nicht mehr. Wähle einen anderen.";
    public const string ErrorSchedule = "Diese Zeit passt nicht. Bitte wähle sie noch einmal.";

    // The tray area and the quit dialog behind its Quit entry
    public const string TrayTip = "Bramenex";
    public const string TrayOpen = "Bramenex öffnen";
    public const string TrayQuit = "Bramenex beenden";
    public const string QuitTitle = "Bramenex beenden?";

    public const string QuitMessage =
        "Deine Routinen laufen nur, solange Bramenex läuft. "
        + "Du kannst das Fenster schließen, Bramenex läuft dann im Infobereich weiter.";

    /// The tray icon could not be shown: the close button quits, so the hint
    /// must not promise a tray it is not in.
    public const string QuitMessageNoIcon =
        "Deine Routinen laufen nur, solange Bramenex läuft. "
        + "Minimiere das Fenster, statt es zu schließen, damit sie weiterlaufen.";

    public const string QuitConfirm = "Beenden";

    /// The balloon the first time the close button puts Bramenex in the tray.
    public const string CloseHint = "Bramenex läuft im Infobereich weiter, damit deine Routinen laufen können.";
    public const string CloseHintOk = "OK";

    public const string NoticeDone = "Die Routine ist fertig.";

    public const string NoticeFailed = "Die Routine hat nicht geklappt.";

    public const string NoticeWaiting = "Die Routine braucht dich.";

    /// <summary>
    /// Formatting with the German culture means numbers and dates passed as arguments come out
    /// German-style.
    /// </summary>
    public static string Format(string text, params object[] args) => string.Format(German, text, args);

    /// <summary>
    /// Clamping before the modulo maps 1 to 6 onto DayOfWeek Monday to Saturday and 7 to 0, which
    /// is Sunday. Out-of-range input is pulled in first: 0 reads as Monday and 9 as Sunday.
    /// </summary>
    public static string Weekday(int day) => German.DateTimeFormat.GetDayName(
        (DayOfWeek)(Math.Clamp(day, 1, 7) % 7)); //1 is Monday, 7 is Sunday

    /// "Täglich um 8:00 Uhr" - the time as the user types it, unpadded.
    public static string Schedule(Schedule s)
    {
        // The same parse RoutineRules uses, so a time the core would read as 08:00 is shown as
        // 8:00.
        var (hour, minute) = RoutineRules.HourMinute(s.Time);
        // The hour is unpadded and the minute is padded, so "07:05" is shown as "7:05".
        var time = $"{hour}:{minute:00}";
        // Any unknown kind is treated as daily, as Normalized does. The hourly text uses only the
        // minute; the hour is ignored.
        return s.Kind switch
        {
            RoutineRules.Weekly => $"Jeden {Weekday(s.Weekday)} um {time} Uhr",
            RoutineRules.Hourly => $"Jede Stunde zur Minute {minute}",
            _ => "Täglich um " + time + " Uhr",
        };
    }

    /// "morgen um 8:00 Uhr".
    public static string At(DateTimeOffset at, DateTimeOffset now, TimeZoneInfo zone)
    {
        // Both moments are converted to the zone before their dates are compared, so "heute" and
        // "morgen" follow calendar days in that zone, not elapsed hours. At 23:30, a run at 00:10
        // is already "morgen".
        var local = TimeZoneInfo.ConvertTime(at, zone);
        var today = TimeZoneInfo.ConvertTime(now, zone).Date;
        var day = local.Date == today ? "heute"
            : local.Date == today.AddDays(1) ? "morgen"
            : local.ToString("dddd, dd.MM.", German);
        // "H" leaves the hour unpadded, which matches how Schedule shows its times.
        return day + " um " + local.ToString("H:mm", German) + " Uhr";
    }

    /// "Nächste Routine: Gute Nacht, morgen um 20:00 Uhr" - what the subtitle shows.
    public static string? NextRoutine(IEnumerable<Routine> routines, DateTimeOffset now, TimeZoneInfo zone) =>
        RoutineRules.Next(routines) is var (r, at)
            ? $"Nächste Routine: {r.Name}, " + At(at, now, zone)
            : null;

    /// "Nächster Lauf morgen um 20:00 Uhr" - null while the routine is paused.
    public static string? NextRun(Routine r, DateTimeOffset now, TimeZoneInfo zone) =>
        r.Enabled && RoutineRules.Parse(r.NextRunAt) is { } at
            ? "Nächster Lauf " + At(at, now, zone)
            : null;

    /// "Zuletzt vor 2 Stunden" - null until the routine has run once.
    public static string? LastRun(Routine r, DateTimeOffset now, TimeZoneInfo zone) =>
        RoutineRules.Parse(r.LastRunAt) is { } at
            ? "Zuletzt " + Relative(at, now, zone)
            : null;

    /// "18. Mai 2026, 20:27" - a run's own time, in words.
    public static string RunTime(string rfc3339, TimeZoneInfo zone) =>
        RoutineRules.Parse(rfc3339) is { } at
            ? TimeZoneInfo.ConvertTime(at, zone).ToString("d. MMM yyyy, HH:mm", German)
            : "";

    /// "jetzt", "vor 2 Stunden", "gestern", "letzte Woche", "am 14.05.2026".
    public static string Relative(DateTimeOffset at, DateTimeOffset now, TimeZoneInfo zone)
    {
        // A moment in the future gives a negative span, which falls under the first check and
        // reads as "jetzt".
        var passed = now - at;
        if (passed < TimeSpan.FromMinutes(1)) return "jetzt";
        // The casts truncate. 90 seconds gives "vor 1 Minute", and 59 minutes 59 seconds gives
        // "vor 59 Minuten".
        if (passed < TimeSpan.FromHours(1)) return Plural((int)passed.TotalMinutes, "Minute", "Minuten");
        if (passed < TimeSpan.FromDays(1)) return Plural((int)passed.TotalHours, "Stunde", "Stunden");

        // Days are whole 24-hour spans, not calendar days: 30 hours ago reads as "gestern" even
        // across two date changes. A value of 0 cannot reach this point. From 3 to 6 days the
        // count is shown, 7 to 13 days is "letzte Woche", and 14 to 34 days counts whole weeks, so
        // 20 days gives "vor 2 Wochen". From 35 days on, the date is shown in the zone.
        var days = (int)passed.TotalDays;
        return days switch
        {
            1 => "gestern",
            2 => "vorgestern",
            < 7 => $"vor {days} Tagen",
            < 14 => "letzte Woche",
            < 35 => $"vor {days / 7} Wochen",
            _ => "am " + TimeZoneInfo.ConvertTime(at, zone).ToString("dd.MM.yyyy", German),
        };
    }

    /// <summary>
    /// Only a count of exactly 1 takes the singular; 0 would read "vor 0 Minuten", though the
    /// thresholds above keep it from being passed.
    /// </summary>
    private static string Plural(int n, string one, string many) =>
        n == 1 ? "vor 1 " + one : $"vor {n} " + many;

    /// The message for a failed request - the refusals a user can act on spelled
    /// out, and everything else from <see cref="ErrorTexts"/>.
    public static string Error(Exception error) => error switch
    {
        CoreException { Code: "invalid" } e when e.Message.Contains("name and prompt", StringComparison.Ordinal) => ErrorNameAndPrompt,
        CoreException { Code: "not_found" } e when e.Message.StartsWith("agent", StringComparison.Ordinal) => ErrorAgentGone,
        CoreException { Code: "invalid" } e when e.Message.Contains("time", StringComparison.Ordinal)
            || e.Message.Contains("weekday", StringComparison.Ordinal)
            || e.Message.Contains("schedule", StringComparison.Ordinal) => ErrorSchedule,
        _ => ErrorTexts.For(error),
    };
}
