using System.Threading.Tasks;
using Bramenex.Client.Agents;

namespace Bramenex.Client.Chats
{
    // Adapts ChatsModel to the IChatStarter contract the agents model asks for.
    public sealed class ChatViewStarter : IChatStarter
    {
        private readonly ChatsModel _model;

        public ChatViewStarter(ChatsModel model) { _model = model; }

        /// <summary>
        /// Returns the model's task directly, so failures surface to whoever awaits this call.
        /// </summary>
        public Task StartChatAsync(string agentId) => _model.StartChatAsync(agentId);
    }
}
