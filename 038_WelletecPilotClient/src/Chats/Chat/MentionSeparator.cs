/*
 * Provides one shared, stateless marker object for separator rows in mention lists.
 */
namespace Welletec.Pilot.Client.Chats.Chat
{
    public sealed class MentionSeparator
    {
        public static readonly MentionSeparator Instance = new MentionSeparator();

        private MentionSeparator()
        {
        }
    }
}
