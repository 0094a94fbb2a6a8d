/*
 * Callback that receives the chat info of a created chat.
 */
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.Dialogs.ChatForObject
{
    public interface IChatCreateInteraction
    {
        void OnChatCreated(INChatInfo chatInfo);
    }
}
