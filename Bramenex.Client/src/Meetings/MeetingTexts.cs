using System.Globalization;
using Bramenex.Client.Api;
using Bramenex.Client.Wire;

namespace Bramenex.Client.Meetings;

// The Meetings area's words, shaped out of core's: status names, the speakers
// handoff, the "too long" switch and the memory's byte counts. Every sentence
// stays in Texts (the translator's one place); these are the choices between them.
public static class MeetingTexts
{
    /// <summary>
    /// Every number and date below goes through this culture, so the decimal comma and the German
    /// month names appear whatever the machine's own culture is.
    /// </summary>
    internal static readonly CultureInfo German = CultureInfo.GetCultureInfo("de-DE");

    // A new meeting says whether consent is still missing or it is ready to record:
    // consent is the gate before any recording.
    public static string Status(Meeting m) => m.Status switch
    {
        MeetingStatus.New when MeetingRules.NeedsConsent(m) => Texts.MeetingStatus_New,
        MeetingStatus.New => Texts.MeetingStatus_ReadyToRecord,
        MeetingStatus.Recorded => Texts.MeetingStatus_Recorded,
        MeetingStatus.Transcribing => Texts.MeetingStatus_Transcribing,
        MeetingStatus.Transcribed => Texts.MeetingStatus_Transcribed,
        MeetingStatus.Extracting => Texts.MeetingStatus_Extracting,
        MeetingStatus.Review => Texts.MeetingStatus_Review,
        MeetingStatus.Done => Texts.MeetingStatus_Done,
        MeetingStatus.Failed => Texts.MeetingStatus_Failed,
        _ => Texts.MeetingStatus_Unknown,
    };

    // The handoff's one message. Without a take to listen to again, the sentence
    // without the recording is used; a done meeting adds its closing sentence.
    public static string JoinSpeakersMessage(bool hasRecording, bool done)
        => (hasRecording ? Texts.Meeting_JoinSpeakersMessage : Texts.Meeting_JoinSpeakersMessageNoRecording)
            + (done ? " " + Texts.Meeting_JoinSpeakersDone : "");

    // The card line and the detail view's quiet line share one shape, so the two
    // never drift apart: a picked template by name, or the words for none, or the
    // saved one's name being gone.
    public static string TemplateLine(Meeting m)
        => m.Template switch
        {
            "" => Texts.Meeting_NoTemplateLine,
            _ when string.IsNullOrEmpty(m.TemplateName) => Texts.Meeting_TemplateGoneLine,
            _ => Format(Texts.Meeting_TemplateLine, m.TemplateName),
        };

    // A core refusal gets its own sentence where one is known; everything else gets
    // the generic line.
    public static string Error(Exception error)
        => error is CoreException core ? (Error(core.Code, core.Message) ?? ErrorTexts.For(error)) : ErrorTexts.For(error);

    // A refusal that arrived on the wire reads the same as a thrown one.
    public static string Error(WireError e)
        => Error(e.Code, e.Message) ?? ErrorTexts.For(new CoreException(e.Code, e.Message, null, null));

    // The core's own words for a refused template, when the refusal is about a template.
    public static string TemplateReason(CoreException e)
        => e.Code == "invalid" && e.Message.Contains("template", StringComparison.Ordinal) ? e.Message : null;

    // A template action refused while the core is busy says so; everything else is Error.
    public static string TemplateError(Exception error)
        => error is CoreException { Code: "busy" } ? Texts.TemplateError_Busy : Error(error);

    // One code from core, mapped to German here so the caption never carries the
    // English words verbatim. Unknown codes and messages give null.
    public static string Error(string code, string message)
    {
        // Ordinal and case-sensitive: the core's message must contain the phrase exactly as
        // written here, capitals included.
        bool Has(string s) => message.Contains(s, StringComparison.Ordinal);
        // Arms are tried top down and the first match wins, so the catch-all "template" arm stays
        // last. A too-large template's message also contains "template", and moved above it would
        // read as unreadable.
        return code switch
        {
            "consent_missing" => Texts.MeetingError_ConsentMissing,
            "asr_missing" => Texts.MeetingError_AsrMissing,
            "asr_models_missing" => Texts.MeetingError_AsrModelsMissing,
            "asr_failed" => Texts.MeetingError_AsrFailed,
            "interrupted" => Texts.MeetingError_Interrupted,
            "template_changed" => Texts.MeetingError_TemplateChanged,
            "no_connection" => Texts.MeetingError_NoConnection,
            // The folder and recording refusals, told apart by their message.
            "invalid" when Has("a file exists") => Texts.MeetingError_FileExists,
            "invalid" when Has("meeting folders") => Texts.MeetingError_MeetingFolders,
            "invalid" when Has("written into that folder") || Has("folder of path") => Texts.MeetingError_CannotWrite,
            "invalid" when Has("no recording") => Texts.MeetingError_NoRecording,
            "invalid" when Has("too long") => Texts.MeetingError_TooLong,
            // The documents folder and template refusals.
            "invalid" when Has("no folder for the documents") => Texts.MeetingError_NoDocumentsFolder,
            "invalid" when Has("Bramenex's data folder") => Texts.MeetingError_DataFolder,
            "invalid" when Has("cannot be made") => Texts.MeetingError_CannotMakeFolder,
            "invalid" when Has("not a folder") || Has("folder must be") => Texts.MeetingError_NotAFolder,
            "invalid" when Has("too many documents") => Texts.MeetingError_TooManyDocuments,
            "invalid" when Has("moved or deleted") || Has("is gone") => Texts.MeetingError_TemplateGone,
            "invalid" when Has("name is longer") => Texts.MeetingError_NameTooLong,
            "invalid" when Has("control characters") => Texts.MeetingError_NameControl,
            // Every size cap maps to the one "too large" sentence.
            "invalid" when Has("larger than") => Texts.MeetingError_TemplateTooLarge,
            "invalid" when Has("template") => Texts.MeetingError_TemplateUnreadable,
            _ => null,
        };
    }

    // The speech download's problem codes; any other code, or none, gets the
    // generic sentence.
    public static string SpeechError(WireError e) => e?.Code switch
    {
        "unreachable" => Texts.SpeechError_Unreachable,
        "upstream" => Texts.SpeechError_Upstream,
        "checksum" => Texts.SpeechError_Checksum,
        "disk" => Texts.SpeechError_Disk,
        "interrupted" => Texts.SpeechError_Interrupted,
        _ => Texts.SpeechError_Other,
    };

    // The retention line's two possible sentences — keep, or the days ahead.
    // Zero is the keep line.
    public static string Retention(int days)
        => days == 0 ? Texts.Retention_Keep : string.Format(German, Texts.Retention_Days, days);

    // Playback's clock: minutes and seconds under an hour, hours, minutes and
    // seconds beyond it — never a sub-second digit.
    public static string Clock(double seconds)
    {
        // The cast drops the fraction, so 59.9 reads "0:59". Negatives read "0:00". 125 gives
        // "2:05"; 3725 gives "1:02:05".
        var s = Math.Max((long)seconds, 0);
        return s < 3600
            ? $"{s / 60}:{s % 60:00}"
            : $"{s / 3600}:{s / 60 % 60:00}:{s % 60:00}";
    }

    // "2026-06-04 13:45 Meeting" — Live's title default, in the user's own zone.
    public static string DefaultTitle(DateTimeOffset now, TimeZoneInfo zone)
        => TimeZoneInfo.ConvertTime(now, zone).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + " Meeting";

    // A point in time for a card's date column: day, month and year, hour and minute,
    // in the user's own zone and in German. Empty when the text does not parse.
    public static string When(string rfc3339, TimeZoneInfo zone)
        => DateTimeOffset.TryParse(rfc3339, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at)
            ? TimeZoneInfo.ConvertTime(at, zone).ToString("d. MMM yyyy, HH:mm", German)
            : "";

    // A bare date for the header strip, DD.MM.YYYY in the user's zone. Empty when the
    // text does not parse.
    public static string Day(string rfc3339, TimeZoneInfo zone)
        => DateTimeOffset.TryParse(rfc3339, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at)
            ? TimeZoneInfo.ConvertTime(at, zone).ToString("dd.MM.yyyy", German)
            : "";

    // Decimal units with a German comma — the memory counts gigabytes, not GiB.
    public static string Bytes(long bytes) => bytes switch
    {
        >= 1_000_000_000 => (bytes / 1e9).ToString("0.#", German) + " GB",
        >= 1_000_000 => (bytes / 1e6).ToString("0.#", German) + " MB",
        >= 1_000 => (bytes / 1e3).ToString("0", German) + " kB",
        _ => bytes.ToString(German) + " Byte",
    };

    // "42 %" — rounded, capped at 100 and floored at 0: a display must not trust
    // the fraction to stay between 0 and 1.
    public static string Percent(double fraction)
        => Math.Round(Math.Clamp(fraction, 0, 1) * 100).ToString(German) + " %";

    // The card's field line — the word beside the number is what makes "3 Felder" a
    // sentence instead of a count.
    public static string FieldCount(int fields) => fields switch
    {
        0 => Texts.SettingsMeetings_NoFields,
        1 => Texts.SettingsMeetings_OneField,
        _ => string.Format(German, Texts.SettingsMeetings_Fields, fields),
    };

    // The warning above the empty editor — null when nothing or everything was left
    // out, because then there is nothing to single out.
    public static string LeftOut(int left, int total) => left is 0 || left == total ? null
        : left == 1 ? Texts.Review_LeftOutOne
        : Format(Texts.Review_LeftOut, left);

    // The four names the core uses as ids, in the German the rest of the app speaks.
    // Unknown ids are shown as-is, never hidden — a new core step must not make the
    // log quietly incomplete.
    public static string UsageStep(string step) => step switch
    {
        "transcription" => Texts.Usage_Transcription,
        "cleanup" => Texts.Usage_Cleanup,
        "extraction" => Texts.Usage_Extraction,
        "chat" => Texts.Usage_Chat,
        _ => step,
    };

    // "↑825 · ↓156" with the German thousands grouping the app writes numbers in.
    // One side missing is that side omitted, not invented as 0.
    public static string UsageTokens(UsageEntry e) => UsageTokens(e.InputTokens, e.OutputTokens);

    /// <summary>
    /// Each count is grouped the German way, 1234567 as "1.234.567".
    /// </summary>
    public static string UsageTokens(long? input, long? output)
    {
        var parts = new List<string>();
        if (input is { } i) parts.Add(Format(Texts.Usage_TokensIn, i.ToString("N0", German)));
        if (output is { } o) parts.Add(Format(Texts.Usage_TokensOut, o.ToString("N0", German)));
        // With neither count known the cell shows a dash, never an empty string.
        return parts.Count == 0 ? "–" : string.Join(" · ", parts);
    }

    // One chat answer's line: the model, the time, and the tokens in and out, each
    // omitted when missing, a missing count never written as 0.
    public static string UsageLine(MessageUsage u)
    {
        // Empty parts are dropped, so an answer without any figures shows no line.
        var parts = new List<string> { u.Model, UsageDuration(u.Ms) };
        // Three shapes: both counts, only in, or only out. With neither the part is "", which the
        // filter below drops.
        parts.Add(Grouped(u.InputTokens) is { } i
            ? (Grouped(u.OutputTokens) is { } o ? Format(Texts.Usage_LineBoth, i, o) : Format(Texts.Usage_LineIn, i))
            : Grouped(u.OutputTokens) is { } o2 ? Format(Texts.Usage_LineOut, o2) : "");
        return string.Join(" · ", parts.Where(p => p.Length > 0));
    }

    // Started work says UNDER one second for anything shorter: "0 s" reads as a wait
    // begun and abandoned.
    public static string UsageDuration(long ms)
    {
        // Everything under half a second, zero included, reads "<1 s". From 500 ms on it rounds to
        // at least "1 s".
        if (ms < 500) return "<1 s";
        // Away from zero, so 2500 ms reads "3 s"; the default banker's rounding would give "2 s".
        var s = (long)Math.Round(ms / 1000.0, MidpointRounding.AwayFromZero);
        // A minute or more reuses Clock with the unit after it: 90 s reads "1:30 min", 3725 s
        // "1:02:05 h".
        return s < 60 ? $"{s} s" : Clock(s) + (s < 3600 ? " min" : " h");
    }

    /// <summary>
    /// Null stays null, so callers can test `is { }` and leave a missing count out instead of
    /// writing 0.
    /// </summary>
    internal static string Grouped(long? n) => n is { } v ? v.ToString("N0", German) : null;

    /// <summary>
    /// Always the German culture, whatever the thread's culture is.
    /// </summary>
    public static string Format(string text, params object[] args) => string.Format(German, text, args);
}
