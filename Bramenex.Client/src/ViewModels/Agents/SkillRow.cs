/*
 * Pairs a skill with conflict, usage and share text; each matching flag is true when its text is
 * non-empty.
 */
using Bramenex.Client.Agents;
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Agents;

public sealed record SkillRow(
    Skill Skill,
    string ConflictText,
    string UsedByText,
    string ShareText)
{
    public string Id => Skill.Id;
    public string Title => Skill.Title;
    public string Description => Skill.Description;
    public bool IsOwn => AgentRules.IsOwn(Skill);
    /// <summary>
    /// Always the opposite of IsOwn, so each row is exactly one of own or team.
    /// </summary>
    public bool IsTeam => !IsOwn;
    public string TeamText => AgentTexts.TeamBy(Skill.Author);
    public bool HasConflict => ConflictText.Length > 0;
    public bool IsUsed => UsedByText.Length > 0;
    public bool CanShare => ShareText.Length > 0;
    /// <summary>
    /// Inverts the skill's Off flag.
    /// </summary>
    public bool AutoUse => !Skill.Off;
}
