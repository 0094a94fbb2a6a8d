/*
 * Enum of four chat message states: NotSent, Unread, Read and ReadAll.
 */
namespace Welletec.Pilot.Client.Chats.Chat
{
    public enum ChatMessageStatus
    {
        NotSent,
        Unread,
        Read,
        ReadAll
    }
}
