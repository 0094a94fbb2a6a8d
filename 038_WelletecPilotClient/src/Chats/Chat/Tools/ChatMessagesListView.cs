using System.Windows.Controls;

namespace Welletec.Pilot.Client.Chats.Chat.Tools
{
    /// <summary>
    /// List of chat messages (the message search results). A click on the list itself, not on a
    /// message, is told apart by this type.
    /// </summary>
    public class ChatMessagesListView : ListView
    {
    }
}
