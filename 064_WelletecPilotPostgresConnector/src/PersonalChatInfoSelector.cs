/*
 * Finds the personal chat two people share by joining chats with two chat_members rows, one for
 * each person. A lateral subquery then picks that chat's newest message among the types
 * MessageTypeHelper allows. The chat columns come first, under the aliases ChatSelector.GetChat
 * reads, followed by every message column, which MessageSelector.GetMessage reads from the same
 * row. The command text is fixed at construction, and only the two person ids change per call.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Finds the personal chat (ChatKind.Personal) that two people share, with its last message.
    /// The unread counters and relations are filled by the caller.
    /// </summary>
    public class PersonalChatInfoSelector : IDisposable
    {
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramPersonId;
        private readonly NpgsqlParameter _paramCurrentPersonId;

        public PersonalChatInfoSelector(NpgsqlConnection connection)
        {
            // The inner joins mean a row comes back only when both people have a member row and
            // the chat has at least one message of an allowed type. The lateral subquery runs per
            // chat, and its descending limit 1 gives that chat's latest message by server time.
            // limit 1 makes the reader see at most one chat. When both ids are equal, both joins
            // hit the same member row.
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "select " +
                              "chats.id as chatId, chats.name as chatName, chats.description as chatDescription, " +
                              "chats.creator_id as chatCreator, chats.type as chatType, chats.creation_date_utc as creationDateUtc, " +
                              "last_msg.* " +
                              "from chats " +
                              "inner join chat_members as person_chats on person_chats.chat_id = chats.id and person_chats.person_id = @personId " +
                              "inner join chat_members as current_person_chats on current_person_chats.chat_id = chats.id and current_person_chats.person_id = @currentPersonId " +
                              "inner join lateral ( " +
                              "select m.* from messages m where m.chat_id = chats.id and " +
                              MessageTypeHelper.GetTypesForLastMessageInChat("m.type") +
                              " order by m.date_time_server_utc desc limit 1 " +
                              ") as last_msg on true " +
                              $"where chats.type = {(int)ChatKind.Personal} " +
                              "limit 1"
            };
            _paramPersonId = new NpgsqlParameter { ParameterName = "@personId", DbType = DbType.Int32 };
            _paramCurrentPersonId = new NpgsqlParameter { ParameterName = "@currentPersonId", DbType = DbType.Int32 };
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramCurrentPersonId);
        }

        /// <summary>
        /// Returns null when the two people share no personal chat.
        /// </summary>
        public async Task<DChatInfo> SelectAsync(int personId, int currentPersonId)
        {
            _paramPersonId.Value = personId;
            _paramCurrentPersonId.Value = currentPersonId;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                if (!await reader.ReadAsync())
                    return null;
                var chat = ChatSelector.GetChat(reader);
                // Column 0 is the chatId alias, so the id comes from the row itself.
                chat.Id = reader.GetGuid(0);
                // last_msg.* keeps the messages table's own column names, and they follow the chat
                // columns in this row.
                var message = MessageSelector.GetMessage(reader);
                return new DChatInfo { Chat = chat, LastMessage = message };
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
