using System.Windows.Controls;

namespace Welletec.Pilot.Client.Chats.ChatsList
{
    /// <summary>
    /// List of chats in the chats viewer, beside the selected chat.
    /// </summary>
    public class ChatsListView : ListView
    {
    }
}
