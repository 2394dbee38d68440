/*
 * Wraps a wire agent with display text for one card; identity and flags read straight from the
 * agent, and each Has flag checks whether its text is non-empty.
 */
using Bramenex.Client.Wire;

namespace Bramenex.Client.ViewModels.Agents;

public sealed record AgentCard(
    Agent Agent,
    string Description,
    bool HasDescription,
    int Hue,
    string Letter,
    string FolderName,
    string ConnectorsText,
    string SkillsText)
{
    public string Id => Agent.Id;
    public string Name => Agent.Name;
    public bool IsBuiltin => Agent.Builtin;
    /// <summary>
    /// Team status comes from the agent's Managed flag.
    /// </summary>
    public bool IsTeam => Agent.Managed;
    public bool CanDelete => Agent.CanDelete;
    public bool Auto => Agent.Auto;
    public bool HasFolder => FolderName.Length > 0;
    public bool HasConnectors => ConnectorsText.Length > 0;
    public bool HasSkills => SkillsText.Length > 0;
}
