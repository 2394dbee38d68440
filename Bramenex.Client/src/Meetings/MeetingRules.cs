using System.Globalization;
using Bramenex.Client.Wire;
using Bramenex.Client.Wire.Bodies;

namespace Bramenex.Client.Meetings;

/// <summary>The conventions the meeting surface leans on. Reading and editing one meeting work the
/// same way everywhere, so the surface and its tests share one definition.</summary>
public static class MeetingRules
{
    /// <summary>What a transcript line reads as. The line itself is primary: a line recognised as a
    /// foreign language is shown as heard when asked for, else its rendering.</summary>
    public static string TextShown(this Segment s, bool heard) =>
        heard && s.Original != "" ? s.Original : s.Text;

    /// <summary>Whether the summary is shown at all. A meeting that records fields no longer shows
    /// the summary.</summary>
    public static bool SummaryInDocument(this Meeting m) => m.Fields.Count == 0;

    /// <summary>A field's own heading: the label up to the first colon. What rides along after the
    /// colon is detail, never part of the heading. A heading given all in upper case is shown with
    /// each word longer than three letters title-cased; a heading in mixed case is left as written.</summary>
    public static string Title(this MeetingField f)
    {
        // Only the first colon splits the label, so "Budget: in EUR: netto" has the heading
        // "Budget".
        string head = f.Label.Split(':', 2)[0].Trim();
        // A label that begins with a colon has an empty heading.
        if (head.Length == 0)
            return f.Label;           // a label that is all detail shows as the model gave it
        // A heading already in mixed case counts as written on purpose and is returned unchanged.
        if (head != head.ToUpper(MeetingTexts.German)) return head;
        TextInfo text = MeetingTexts.German.TextInfo;
        // ToTitleCase leaves words that are all upper case as they are, so each word is lowered
        // first. Words of three letters or fewer keep their capitals, so "PROJEKT STAND KW"
        // becomes "Projekt Stand KW".
        return string.Join(' ', head.Split(' ').Select(w => w.Length > 3 ? text.ToTitleCase(text.ToLower(w)) : w));
    }

    /// <summary>What a field displays and exports as. A checkbox is bool on the wire: displayed and
    /// exported as yes/no, not the model's raw "true". A table's " | " separators are shown as " · ".
    /// Everything else shows as it is.</summary>
    public static string Shown(this MeetingField f) => f.Kind switch
    {
        "checkbox" => f.Value == "true" ? Texts.Review_Yes : Texts.Review_No,
        _ when f.Format == "table" => f.Value.Replace(" | ", " · "),
        _ => f.Value,
    };

    /// <summary>The options a field may take, as (value, display) pairs. Empty when the field is
    /// not a checkbox or a choice.</summary>
    public static IReadOnlyList<(string Value, string Shown)> Choices(this MeetingField f) => f.Kind switch
    {
        "checkbox" => [("true", Texts.Review_Yes), ("false", Texts.Review_No)],
        "choice" => [.. f.Options.Select(o => (o, o))],
        _ => [],
    };

    /// <summary>Whether the meeting failed while transcribing.</summary>
    public static bool FailedTranscribing(this Meeting m) =>
        m.Status == MeetingStatus.Failed && m.FailedAt == "transcribing";

    /// <summary>Whether the meeting still waits for consent: it carries no consent date.</summary>
    public static bool NeedsConsent(this Meeting m) => m.ConsentAt.Length == 0;

    /// <summary>A transcription that failed with no transcript and no audio left. The only thing
    /// to offer is a new recording.</summary>
    public static bool NeedsNewRecording(this Meeting m) =>
        m.FailedTranscribing() && m.Transcript.Count == 0 && m.Audio.Path.Length == 0;

    /// <summary>A speaker is shown by name, else by role, else by id. The id is appended to the role
    /// only when another unnamed speaker carries the same role.</summary>
    public static string SpeakerName(this Meeting m, string id)
    {
        // If ids repeat, only the first speaker with that id is used.
        Speaker? speaker = m.Speakers.FirstOrDefault(s => s.Id == id);
        if (speaker is null || (speaker.Name is not { Length: > 0 } && speaker.Role is { Length: 0 })) return id;
        if (speaker.Name is { Length: > 0 } name) return name;
        // The id is appended only when another unnamed speaker shares the role, as in "Interviewer
        // (s2)", so that the two can be told apart.
        if (m.Speakers.Any(o => o.Id != id && o.Name.Length == 0 && o.Role == speaker.Role))
            return $"{speaker.Role} ({id})";
        return speaker.Role!;
    }

    /// <summary>Whether a meeting is worth showing its speakers: more than one, or a single one that
    /// carries a name.</summary>
    public static bool DistinguishesSpeakers(this Meeting m) =>
        m.Speakers.Count > 1 || m.Speakers is [{ Name.Length: > 0 }];

    /// <summary>Whether speakers may still be joined: the meeting can be re-evaluated, has a
    /// transcript, and has more than one speaker or a single one with a name or a role.</summary>
    public static bool CanJoinSpeakers(this Meeting m) =>
        m.CanReevaluate() && m.Transcript.Count > 0
        && (m.Speakers.Count > 1 || m.Speakers is [{ Name.Length: > 0 } or { Role.Length: > 0 }]);

    /// <summary>The speakers, longest-spoken first, with the seconds each carried.</summary>
    public static IReadOnlyList<(Speaker Speaker, double Seconds)> SpeakersByTime(this Meeting m)
    {
        var time = m.Transcript.GroupBy(s => s.Speaker)
            .ToDictionary(g => g.Key, g => g.Sum(s => s.End - s.Start));
        // A speaker with no transcript lines gets 0 seconds. Lines whose speaker id is not in the
        // speaker list are not counted. The sort is stable, so ties keep the speaker list order.
        return m.Speakers.Select(s => (s, Seconds: time.GetValueOrDefault(s.Id)))
            .OrderByDescending(e => e.Seconds).ToList();
    }

    /// <summary>The transcript lines a reference points at, kept as numbers - a number the
    /// transcript does not carry points at nothing.</summary>
    public static IReadOnlySet<int> Segments(this Meeting m, IEnumerable<int> evidence) =>
        evidence.Intersect(m.Transcript.Select(s => s.N)).ToHashSet();

    /// <summary>The transcript lines a selection points at: "summary" is the summary's evidence,
    /// "n:&lt;lines&gt;" a comma-separated list of line numbers, otherwise a field id.</summary>
    public static IReadOnlyList<int> EvidenceFor(this Meeting m, string selected) => selected switch
    {
        null => Array.Empty<int>(),
        "summary" => m.Summary.Evidence,
        _ when selected.StartsWith("n:", StringComparison.Ordinal) =>
            selected[2..].Split(',').Select(s => int.TryParse(s, NumberStyles.None,
                CultureInfo.InvariantCulture, out int n) ? n : 0).Where(n => n > 0).ToList(),
        _ => m.Fields.FirstOrDefault(f => f.Id == selected)?.Evidence ?? Array.Empty<int>(),
    };

    /// <summary>The meeting update that renames one speaker, keeping the title and model.</summary>
    public static MeetingUpdate Renaming(this Meeting m, string speakerId, string name) => new(
        m.Title, null, m.Model, [new(speakerId, name)]);

    /// <summary>Whether extraction may be re-run on this meeting: it is transcribed, in review or
    /// done, or its extraction failed.</summary>
    public static bool CanReevaluate(this Meeting m) => m.Status switch
    {
        MeetingStatus.Transcribed or MeetingStatus.Review or MeetingStatus.Done => true,
        MeetingStatus.Failed when m.FailedAt is "extracting" => true,
        _ => false,
    };

    /// <summary>What the person has to know after a glossary entry was added: a team glossary applies
    /// to all its meetings, an own one offers re-evaluation where that is allowed, else it is just
    /// saved.</summary>
    public static GlossaryOutcome AfterGlossaryAdd(bool teamInEffect, bool canReevaluate) =>
        teamInEffect ? GlossaryOutcome.TeamGlossary
            : canReevaluate ? GlossaryOutcome.OfferReevaluate : GlossaryOutcome.Saved;

    /// <summary>Whether a glossary entry's texts can be stored: each at most 100 characters, no
    /// parentheses in either, and no comma in the heard text.</summary>
    public static bool GlossaryTextsAcceptable(string term, string heard) =>
        term.Length <= 100 && heard.Length <= 100 &&
        term.AsSpan().IndexOfAny('(', ')') < 0 && heard.AsSpan().IndexOfAny(',', '(', ')') < 0;

    /// <summary>The meeting update that changes its document type, keeping the title and model.</summary>
    public static MeetingUpdate ChangingTemplate(this Meeting m, string template) =>
        new(m.Title, template, m.Model, null);

    /// <summary>Whether the speech won't run until the person sets it up: no usable model, a model
    /// error, or a failed download.</summary>
    public static bool NeedsSetup(this Speech s) =>
        s.Status is SpeechStatus.Missing or SpeechStatus.Failed;

    /// <summary>Whether a meeting offers its chat at all: it is transcribed, in review or done, or
    /// its extraction failed.</summary>
    public static bool HasChat(this Meeting m) => m.Status switch
    {
        MeetingStatus.Transcribed or MeetingStatus.Review or MeetingStatus.Done => true,
        MeetingStatus.Failed => m.FailedAt == "extracting",
        _ => false,
    };

    /// <summary>The meetings grouped by ISO calendar week and filtered by title and date: newest
    /// week first, newest first within the week, one trailing group for meetings whose date could
    /// not be read - shown only when no date range is set. A reversed range is swapped. `openOnly`
    /// leaves out meetings that are checked.</summary>
    public static IReadOnlyList<MeetingWeek> Weeks(IEnumerable<Meeting> meetings, string search,
        DateOnly? from, DateOnly? to, TimeZoneInfo zone, bool openOnly = false)
    {
        // A null search counts as empty, and a search of only blanks matches every title.
        search = (search ?? "").Trim();
        // Swapping the bounds means a reversed range still filters instead of matching nothing.
        if (from is { } a && to is { } b && a > b) (from, to) = (b, a);
        CompareInfo compare = MeetingTexts.German.CompareInfo;
        var dated = new System.Collections.Generic.List<(Meeting M, DateTimeOffset At, DateOnly Day)>();
        var undated = new System.Collections.Generic.List<Meeting>();
        foreach (Meeting m in meetings)
        {
            if (openOnly && m.Checked) continue;
            // The German culture's comparison ignores case and diacritics, so "muller" finds
            // "Müller".
            if (search.Length > 0 && compare.IndexOf(m.Title, search,
                CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) < 0) continue;
            // A timestamp without an offset is read as UTC, not as local time.
            if (!DateTimeOffset.TryParse(m.CreatedAt, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out DateTimeOffset at))
            {
                // A meeting whose date cannot be read cannot be placed inside a range, so it is
                // dropped whenever a bound is set.
                if (from is null && to is null) undated.Add(m);
                continue;
            }
            // The day is taken in the viewer's zone, so the date filter and the week can differ
            // from the UTC date. 23:30 UTC in Berlin summer time is 01:30 on the next day.
            DateOnly day = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(at, zone).DateTime);
            if (from is { } f && day < f) continue;
            if (to is { } t && day > t) continue;
            dated.Add((m, at, day));
        }
        // Ordering by instant before grouping makes both the weeks and the meetings inside each
        // week come out newest first, because GroupBy keeps the order of first appearance and the
        // order within each group.
        var weeks = dated.OrderByDescending(d => d.At)
            .GroupBy(d => (ISOWeek.GetYear(d.Day.ToDateTime(TimeOnly.MinValue)),
                           ISOWeek.GetWeekOfYear(d.Day.ToDateTime(TimeOnly.MinValue))))
            .Select(g => new MeetingWeek(WeekHeader(g.Key.Item1, g.Key.Item2),
                g.Select(d => d.M).ToList()))
            .ToList();
        // The undated group always comes after every dated week.
        if (undated.Count > 0) weeks.Add(new MeetingWeek(Texts.Meetings_Undated, undated));
        return weeks;
    }

    /// <summary>One list group: a week header and the meetings in it, newest first.</summary>
    /// <param name="Header">'KW 23 · 01.06. – 07.06.2026' - the week's number and the dates it spans.</param>
    /// <param name="Meetings">The week's meetings, newest first.</param>
    public sealed record MeetingWeek(string Header, IReadOnlyList<Meeting> Meetings);

    /// <summary>'KW 23 · 01.06. – 07.06.2026': the ISO week's number and the dates it spans.</summary>
    /// <param name="year">The ISO week-numbering year (note: not always the calendar year the week starts in).</param>
    /// <param name="week">The ISO week number, 1–53.</param>
    private static string WeekHeader(int year, int week)
    {
        // The year here is the ISO week-numbering year from the grouping key, and
        // ISOWeek.ToDateTime needs that year rather than the calendar year.
        DateTime monday = ISOWeek.ToDateTime(year, week, DayOfWeek.Monday);
        DateTime sunday = monday.AddDays(6);
        CultureInfo de = MeetingTexts.German;
        // The year is left off the start date unless the week crosses a year boundary, as in "KW 1
        // · 29.12.2025 – 04.01.2026".
        string from = monday.ToString(monday.Year == sunday.Year ? "dd.MM." : "dd.MM.yyyy", de);
        return $"KW {week} · {from} – {sunday.ToString("dd.MM.yyyy", de)}";
    }
}
