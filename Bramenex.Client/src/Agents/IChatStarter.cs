namespace Bramenex.Client.Agents;

/// <summary>Lets the list open a chat without knowing the conversation list exists:
/// it asks for a fresh chat that speaks as the chosen agent.</summary>
public interface IChatStarter
{
    /// <summary>
    /// Returns no chat handle, so the caller never touches the conversation list.
    /// </summary>
    Task StartChatAsync(string agentId);
}
