using System.Text.Json.Serialization;

namespace Bramenex.Client.Wire.SkillBodies;

// Body forms for a skill's chosen file. SkillText.BaseSha256 says what a change was written on top of.
    /// <summary>A skill's name and content.</summary>
    public sealed record SkillText(string Name, string Title, string Description, string Body, string? BaseSha256 = null);

    /// <summary>Sharing a skill, with the person's confirmation about personal data in it.</summary>
    public sealed record ShareRequest(bool ConfirmPersonalData);

    /// <summary>The share record; <see cref="Pending"/> while its status is still pending.</summary>
    public sealed record SharedSkill(string Id, string Status)
    {
        /// <summary>
        /// Pending is derived from Status, so it is left out of the JSON and only Status travels.
        /// The == comparison is ordinal and case-sensitive, so "Pending" reads as not pending, and
        /// so does a null Status.
        /// </summary>
        [JsonIgnore]
        public bool Pending => Status == "pending";
    }

    /// <summary>A skill proposal under review. <see cref="Reason"/> says what problem it fixes.</summary>
    public sealed record SkillProposal(string Title, string Description, string Body, string Reason, bool ConfirmPersonalData);

    /// <summary>A proposal to act on.</summary>
    public sealed record ProposalId(string Id);

    /// <summary>A local folder import. <see cref="Replace"/> asks to replace an existing skill.</summary>
    public sealed record ImportRequest(string Path, bool Replace);

    /// <summary>The imported skill plus how many files were refused.</summary>
    public sealed record ImportResult(Skill Skill, int Dropped);

    /// <summary>Turns a skill off or back on.</summary>
    public sealed record OffRequest(bool Off);
