using Bramenex.Client.Api;
using Bramenex.Client.Navigation;
using Bramenex.Client.Platform;
using Bramenex.Client.State;
using Bramenex.Client.ViewModels;
using Bramenex.Client.ViewModels.Agents;
using Bramenex.Client.Wire;

namespace Bramenex.Client.Agents;

/// <summary>
/// The agents screens' slice of the shell-level objects, handed down whole like
/// <c>RoutinesContext</c>: the state, the core, the dialogs and pickers, and a way to start a chat.
/// </summary>
public sealed class AgentContext
{
    /// <param name="chats">Starts a chat with an agent; the app passes a <c>ChatViewStarter</c>.</param>
    public AgentContext(AppState state, INavigator nav, IDialogs dialogs, IChatStarter chats, IFilePicker picker)
    {
        State = state;
        Nav = nav;
        Dialogs = dialogs;
        Picker = picker;
        Chats = chats;
    }

    public AppState State { get; }
    public INavigator Nav { get; }
    public IDialogs Dialogs { get; }
    /// <summary>The folder picker (agent folder, export) and the skill file picker (import).</summary>
    public IFilePicker Picker { get; }
    public IChatStarter Chats { get; }

    /// <summary>
    /// Throws CoreException while the core isn't running, so every API call made through here can
    /// fail that way.
    /// </summary>
    public CoreApi Api => State.Api ?? throw CoreException.CoreDown("core not running");

    /// <summary>
    /// The models on offer for the editor's picker; empty while the core is down or cannot say,
    /// so the editor keeps offering the default.
    /// </summary>
    public async Task<IReadOnlyList<ModelInfo>> ModelsAsync()
    {
        if (State.Api is not { } api) return [];
        try { return await api.ModelsAsync(); }
        catch (Exception e) when (e is CoreException or OperationCanceledException) { return []; }
    }

    /// <summary>
    /// Writes a skill as a folder named after its short name, holding one SKILL.md: the name and
    /// description as front matter, then the instructions. The listed skill carries no body, so the
    /// whole skill is fetched first.
    /// </summary>
    public async Task ExportSkillAsync(Skill skill, string folder)
    {
        var full = await Api.GetSkillAsync(skill.Id);
        var dir = Path.Combine(folder, skill.Name);
        Directory.CreateDirectory(dir);
        var text = "---\n"
            + "name: " + skill.Name + "\n"
            + "description: " + AgentRules.OneLine(full.Description) + "\n"
            + "---\n\n"
            + full.Body.TrimEnd() + "\n";
        await File.WriteAllTextAsync(Path.Combine(dir, "SKILL.md"), text);
    }

    public PageViewModel? Page(Route route) =>
        route is Route.Agents ? new AgentsPageViewModel(this) : null;
}
