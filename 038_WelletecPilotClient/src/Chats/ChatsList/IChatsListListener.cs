/*
 * Listener told when a chat is created or removed, or when a personal chat is resolved.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Chats.ChatsList
{
    public interface IChatsListListener
    {
        void OnChatCreated(INChatInfo chatInfo);
        void OnChatRemoved(INChatInfo chatInfo);
        void OnPersonalChatResolved(ChatItemViewModel chat);
    }
}
