using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Messages
{
    /// <summary>
    /// Which message types are shown, indexed and searched, and the matching SQL conditions on a
    /// type column (the type is stored as its number). The SQL is built only from enum numbers,
    /// so it holds no outside text. A partial index built with one of these conditions serves
    /// only queries that repeat the same condition, so the lists must not change order.
    /// </summary>
    public static class MessageTypeHelper
    {
        /// <summary>
        /// Messages that carry text and go into the search index (an edit changes the text of the
        /// message it edits).
        /// </summary>
        public static readonly IReadOnlyCollection<MessageType> IndexingTypes = new[]
        {
            MessageType.TextMessage,
            MessageType.MessageAnswer,
            MessageType.EditTextMessage,
            MessageType.ForwardMessage
        };

        /// <summary>
        /// Messages shown in a chat. Read marks, counters and service messages are left out.
        /// </summary>
        public static readonly IReadOnlyCollection<MessageType> TypesToLoad = new[]
        {
            MessageType.TextMessage,
            MessageType.ChatCreation,
            MessageType.ChatMembers,
            MessageType.MessageAnswer,
            MessageType.ChatChanged,
            MessageType.ChatRelation,
            MessageType.EditTextMessage,
            MessageType.MessageReaction,
            MessageType.File,
            MessageType.Location,
            MessageType.Encrypted,
            MessageType.ForwardMessage
        };

        /// <summary>
        /// Messages that can stand as the last message of a chat in the chat list: those shown in
        /// the chat that are not edits of or reactions to another message.
        /// </summary>
        private static readonly IReadOnlyCollection<MessageType> LastMessageInChatTypes = TypesToLoad
            .Where(t => t != MessageType.EditTextMessage && t != MessageType.MessageReaction)
            .ToArray();

        private static readonly IReadOnlyCollection<MessageType> TextTypesWithoutEdit = IndexingTypes
            .Where(t => t != MessageType.EditTextMessage)
            .ToArray();

        public static string GetTypesToLoadInSqlRequest(string column) => InCondition(column, TypesToLoad);

        /// <summary>
        /// The text messages a search reads, edits included.
        /// </summary>
        public static string GetTypesToLoadInSearchSqlRequest(string column) => InCondition(column, IndexingTypes);

        public static string GetTextTypesWithoutEdit(string column) => InCondition(column, TextTypesWithoutEdit);

        public static string GetTypesForLastMessageInChat(string column) => InCondition(column, LastMessageInChatTypes);

        private static string InCondition(string column, IEnumerable<MessageType> types)
        {
            return column + " IN (" + string.Join(", ", types.Select(t => (int)t)) + ")";
        }
    }
}
