/*
 * Groups four string constants that name message fields, each written as a dotted "DMessage."
 * path.
 */
namespace Welletec.Pilot.Core.Search
{
    public static class MessageFieldNames
    {
        public const string ID = "DMessage.Id";
        public const string SERVER_DATE = "DMessage.ServerDate";
        public const string CHAT_ID = "DMessage.ChatId";
        public const string TEXT = "DMessage.Text";
    }
}
