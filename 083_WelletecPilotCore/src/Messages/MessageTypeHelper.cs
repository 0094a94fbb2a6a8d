using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Core.Messages
{
    /// <summary>
    /// Message-type filters shared by the message queries. Each Get...(column) method returns an
    /// SQL condition "column IN (...)" over the integer values of MessageType, to be spliced into a
    /// WHERE clause (it needs no extra brackets). The values are fixed constants, never input.
    /// </summary>
    public static class MessageTypeHelper
    {
        /// <summary>
        /// Types that can stand as a chat's last message in chat lists: what people write (text,
        /// replies, files, locations, encrypted and unknown content) and the visible chat events
        /// (creation, members, changes, relations). A chat's first message is its ChatCreation, so
        /// every chat has one. Read marks, unread-counter drops, edits, reactions and the kept
        /// original text of an edit are service records and never count.
        /// </summary>
        private static readonly MessageType[] LastMessageInChatTypes =
        {
            MessageType.TextMessage,
            MessageType.ChatCreation,
            MessageType.ChatMembers,
            MessageType.MessageAnswer,
            MessageType.ChatChanged,
            MessageType.ChatRelation,
            MessageType.File,
            MessageType.Location,
            MessageType.Unknown,
            MessageType.Encrypted
        };

        /// <summary>
        /// Messages that carry text of their own: new text messages and replies. Edits
        /// (EditTextMessage) only change an earlier message's text.
        /// </summary>
        private static readonly MessageType[] TextTypesWithoutEdit =
        {
            MessageType.TextMessage,
            MessageType.MessageAnswer
        };

        /// <summary>
        /// Messages whose text goes into the message search index: new text messages, replies and
        /// the edits that change their text. The server numbers them (messages.sequence) so the
        /// index can catch up by sequence.
        /// </summary>
        public static readonly IReadOnlySet<MessageType> IndexingTypes = new HashSet<MessageType>
        {
            MessageType.TextMessage,
            MessageType.MessageAnswer,
            MessageType.EditTextMessage
        };

        public static string GetTypesForLastMessageInChat(string column)
        {
            return InCondition(column, LastMessageInChatTypes);
        }

        public static string GetTextTypesWithoutEdit(string column)
        {
            return InCondition(column, TextTypesWithoutEdit);
        }

        /// <summary>
        /// The messages the search index loads: the IndexingTypes.
        /// </summary>
        public static string GetTypesToLoadInSearchSqlRequest(string column)
        {
            return InCondition(column, IndexingTypes.OrderBy(t => t));
        }

        private static string InCondition(string column, IEnumerable<MessageType> types)
        {
            return column + " IN (" + string.Join(", ", types.Select(t => ((int)t).ToString(System.Globalization.CultureInfo.InvariantCulture))) + ")";
        }
    }
}
