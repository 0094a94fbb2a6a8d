/*
 * Host callbacks for a change of the selected chat and for updating the selected title.
 */
namespace Welletec.Pilot.Client.Chats
{
    public interface IChatsListHost
    {
        void OnSelectedChatChanged();
        void UpdateSelectedTitle();
    }
}
