/*
 * Field-name constants for messages, each made of the DMessage type name, a dot and the member
 * name.
 */
namespace Welletec.Pilot.Core.Messages
{
    public static class MessageFieldNames
    {
        public const string ID = "DMessage.Id";
        public const string SERVER_DATE = "DMessage.ServerDate";
        public const string CHAT_ID = "DMessage.ChatId";
        public const string TEXT = "DMessage.Text";
    }
}
