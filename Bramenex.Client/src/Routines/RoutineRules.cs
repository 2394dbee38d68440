using System.Globalization;
using Bramenex.Client.Wire;

namespace Bramenex.Client.Routines;

/// <summary>
/// When a routine runs, as pure rules. A view shows and edits these; the core
/// says when a routine actually runs.
/// </summary>
public static class RoutineRules
{
    public const string Daily = "daily";
    public const string Weekly = "weekly";
    public const string Hourly = "hourly";

    /// <summary>
    /// Hourly minutes are rounded down to this step.
    /// </summary>
    public const int MinuteStep = 5;

    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// The time of day - 24-hour, zero-padded; missing or garbled reads as 08:00.
    public static (int Hour, int Minute) HourMinute(string time)
    {
        var parts = time.Split(':');
        // Exactly two parts, digits only: NumberStyles.None rejects signs and spaces, "08:00:00"
        // falls back, while "8:5" reads as 08:05.
        if (parts.Length != 2 ||
            !int.TryParse(parts[0], NumberStyles.None, Invariant, out var hour) || hour is < 0 or > 23 ||
            !int.TryParse(parts[1], NumberStyles.None, Invariant, out var minute) || minute is < 0 or > 59)
        {
            return (8, 0);
        }

        return (hour, minute);
    }

    /// <summary>
    /// Out-of-range parts are clamped, not rejected: (25, 70) gives "23:59".
    /// </summary>
    public static string Time(int hour, int minute) =>
        string.Create(Invariant, $"{Math.Clamp(hour, 0, 23):00}:{Math.Clamp(minute, 0, 59):00}");

    /// The rule as the core reads it: a known kind, a real time, a weekday.
    public static Schedule Normalized(Schedule s)
    {
        // An unknown or empty kind becomes daily.
        var kind = s.Kind is Weekly or Hourly ? s.Kind : Daily;
        var (hour, minute) = HourMinute(s.Time);
        // Only the minute is rounded: 08:37 becomes 08:35.
        if (kind == Hourly) minute -= minute % MinuteStep;
        // Weekday is kept only for weekly, clamped to 1–7; other kinds get 0.
        return new Schedule
        {
            Kind = kind,
            Time = Time(hour, minute),
            Weekday = kind == Weekly ? Math.Clamp(s.Weekday, 1, 7) : 0,
        };
    }

    /// <summary>
    /// Empty or unparseable gives null; a time without an offset is read as UTC.
    /// </summary>
    public static DateTimeOffset? Parse(string rfc3339) =>
        rfc3339.Length > 0 &&
        DateTimeOffset.TryParse(rfc3339, Invariant, DateTimeStyles.AssumeUniversal, out var at)
            ? at
            : null;

    /// The active routine due soonest, or none - what the view orders by.
    public static (Routine Routine, DateTimeOffset At)? Next(IEnumerable<Routine> routines) =>
        routines
            .Where(r => r.Enabled)
            .Select(r => (routine: r, at: Parse(r.NextRunAt)))
            .Where(x => x.at is not null)
            .OrderBy(x => x.at)
            .FirstOrDefault() is { routine: { } r, at: { } at }
            ? (r, at)
            : null;

    /// The runs a routine has started, newest first. `CreatedAt` is what it is
    /// ordered by - a run's updated time gets bumped again when it finishes.
    public static IEnumerable<Chat> Runs(IEnumerable<Chat> chats, string routineId) =>
        chats
            .Where(c => c.RoutineId == routineId)
            .OrderByDescending(c => Parse(c.CreatedAt) ?? DateTimeOffset.MinValue);
}
