/*
 * Meeting wire records: a meeting kept as raw JSON with typed getters, plus templates, settings
 * and speech options, followed by request bodies for creating, updating, patching and exporting
 * meetings, templates and settings. The patch bodies make every member nullable, so a caller can
 * set any subset of fields. NewMeetingTemplate, by contrast, requires Name and Prompt.
 */
using System.Text.Json;

namespace Bramenex.Client.Wire
{
    /// <summary>Meeting – preserved raw record.</summary>
    public sealed record Meeting(JsonElement Raw) {
        /// <summary>
        /// Throws if "id" is missing or is not a GUID string, unlike State and Title, which fall
        /// back to an empty string when absent.
        /// </summary>
        public Guid Id => Raw.GetProperty("id").GetGuid();
        /// <summary>
        /// GetString returns null for a JSON null, so despite the null-forgiving operator this can
        /// still yield null; a non-string value throws.
        /// </summary>
        public string State => Raw.TryGetProperty("state", out var s) ? s.GetString()! : "";
        public string Title => Raw.TryGetProperty("title", out var t) ? t.GetString()! : "";
    }

    /// <summary>MeetingTemplate.</summary>
    public sealed record MeetingTemplate(
        Guid Id, string Name, string Prompt,
        IReadOnlyList<string>? Tags = null, IReadOnlyList<string>? Participants = null,
        string? Notes = null, int? SortOrder = null, int? UsageCount = null, DateTime? LastUsedAt = null);

    /// <summary>MeetingSettings.</summary>
    public sealed record MeetingSettings(
        bool CorrectionJa = false, bool CorrectionEn = false,
        bool Reformat = true, bool TimestampsEnabled = true,
        string? GlossaryTemplate = null, string CorrectionModel = "");

    /// <summary>Speech.</summary>
    public sealed record Speech(bool Enabled = false, string Language = "ja", string? Connector = null);
}

// ---------- bodies under Bodies.* ----------
namespace Bramenex.Client.Wire.Bodies
{
    /// <summary>
    /// Recording is typed as object, so System.Text.Json serializes it by its runtime type.
    /// </summary>
    public sealed record NewMeeting(
        string? Title = null, IReadOnlyList<string>? With = null,
        object? Recording = null, string? Source = null,
        string? Template = null, IReadOnlyList<string>? Tags = null);

    public sealed record MeetingUpdate(string? Title = null);
    public sealed record MeetingChecked(bool Checked);
    /// <summary>{mime, base64}.</summary>
    public sealed record AudioAttachment(string Mime, string Base64);

    public sealed record FieldPatch(string Field, string Text);
    public sealed record SummaryPatch(string SummaryMarkdown);
    public sealed record ExportTarget(string Target);

    public sealed record NewMeetingTemplate(
        string Name, string Prompt, IReadOnlyList<string>? Tags = null,
        IReadOnlyList<string>? Participants = null, string? Notes = null);

    public sealed record MeetingTemplatePatch(
        string? Name = null, string? Prompt = null, IReadOnlyList<string>? Tags = null,
        IReadOnlyList<string>? Participants = null, string? Notes = null, int? SortOrder = null);

    /// <summary>
    /// Nullable counterpart of MeetingSettings, with one member per setting.
    /// </summary>
    public sealed record MeetingSettingsPatch(
        bool? CorrectionJa = null, bool? CorrectionEn = null, bool? Reformat = null,
        bool? TimestampsEnabled = null, string? GlossaryTemplate = null, string? CorrectionModel = null);

    // ---------- live ----------

    public sealed record LiveStart(int PointerPosition = 0, long ElapsedMs = 0, string State = "ready");
    /// <summary>
    /// Every member must be passed positionally, though each may be null.
    /// </summary>
    public sealed record LiveAnswer(IReadOnlyList<string>? Answer, DateTimeOffset? At, string? AnswerText);

    public sealed record SpeakersMerge(
        string? FromId, string? ToId, string? LabelText, string? AfterOffsetText);
}
