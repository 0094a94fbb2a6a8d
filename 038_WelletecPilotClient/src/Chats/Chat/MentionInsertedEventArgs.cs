/*
 * Declares the handler delegate for mention-inserted events.
 */
namespace Welletec.Pilot.Client.Chats.Chat
{
    public delegate void MentionInsertedEventHandler(object sender, MentionInsertedEventArgs e);
}
