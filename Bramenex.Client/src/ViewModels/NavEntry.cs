using Bramenex.Client.Navigation;

namespace Bramenex.Client.ViewModels;

/// <summary>
/// Crumbs carry the full label. <paramref name="Archived"/> marks a closed conversation's crumb;
/// <paramref name="InArchive"/> places a crumb in the archive. <paramref name="AgentId"/>
/// + <paramref name="AgentName"/> tie a crumb to the agent it was captured with.
/// </summary>
public sealed record NavEntry(
    string Title, Route Route, string Icon, string Help = "", bool Archived = false, bool InArchive = false,
    string AgentId = "", string AgentName = "");
