/*
 * Callback contract told when a chat info is created or removed.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Chats.ChatsList
{
    public interface IChatsList
    {
        void OnChatCreated(INChatInfo chatInfo);
        void OnChatRemoved(INChatInfo chatInfo);
    }
}
