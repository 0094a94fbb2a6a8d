/*
 * Lists chats linked through message_relations by a given relation type, each with its newest
 * message and the person's unread and mention counts. The constructor builds one parameterized
 * command that is reused across calls. SelectAsync sets the two parameter values, runs the query
 * and maps each row by passing the reader to ChatSelector.GetChat and MessageSelector.GetMessage.
 * A chat is kept only when the person is a non-deleted member of it or the chat's type is 2. There
 * is one row per matching relation, so a chat linked by several relations of that type comes back
 * more than once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class AllRelatedChatsSelector : IDisposable
    {
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramPersonId;
        private readonly NpgsqlParameter _paramRelationType;

        public AllRelatedChatsSelector(NpgsqlConnection connection)
        {
            // The lateral subquery picks the single newest message per chat among the types
            // allowed by MessageTypeHelper.GetTypesForLastMessageInChat. Because it is an inner
            // join, a chat with no such message drops out. The left join on chat_members does not
            // add columns; whether it matched is tested in the final where clause. Both count
            // subqueries count the person's message_person rows marked unread, and the second also
            // requires is_mention.
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = $"select " +
                                    $"message_relations.chat_id as chatId, " +
                                    $"chats.name as chatName, " +
                                    $"chats.description as chatDescription, " +
                                    $"chats.creator_id as chatCreator, " +
                                    "chats.type as chatType, " +
                                    "chats.creation_date_utc as creationDateUtc, " +
                                    "last_msg.*, " +
                                    "(select count(1) from message_person where chat_id =  chats.id and person_id = @personId and mark_as_unread = true ) as count, " +
                                    "(select count(1) from message_person where chat_id =  chats.id and person_id = @personId and mark_as_unread = true and is_mention = true ) as mentions_count " +
                                "from " +
                                    $"message_relations " +
                                "inner join " +
                                    $"chats " +
                                "on " +
                                    $"chats.id = message_relations.chat_id " +
                                "left join " +
                                    $"chat_members " +
                                "on " +
                                    $"chat_members.chat_id = message_relations.chat_id and " +
                                    $"chat_members.person_id = @personId and " +
                                    $"chat_members.is_deleted = false " +
                                "inner join lateral ( " +
                                "select m.* from messages m where m.chat_id = chats.id and  " +
                                                 MessageTypeHelper.GetTypesForLastMessageInChat("m.type") +
                                "  order by m.date_time_server_utc desc limit 1 ) " +
                                "as last_msg on true " +
                                "where " +
                                    "message_relations.type = @relationType and " +
                                "( chat_members.chat_id is not null  or chats.type = 2)"
            };

            // The parameters are created and attached once here. SelectAsync only overwrites their
            // values, so the same command can be run again.
            _paramPersonId = new NpgsqlParameter { ParameterName = "@personId", DbType = DbType.Int32 };
            _paramRelationType = new NpgsqlParameter { ParameterName = "@relationType", DbType = DbType.Int32 };

            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramRelationType);
        }

        public void Dispose()
        {
            _command.Dispose();
        }

        /// <summary>
        /// The query has no order by, so the rows come back in whatever order the server produces.
        /// </summary>
        public async Task<List<DChatInfo>> SelectAsync(int personId, ChatRelationType type)
        {
            _paramPersonId.Value = personId;
            _paramRelationType.Value = (int)type;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                var result = new List<DChatInfo>();
                while (await reader.ReadAsync())
                {
                    var chat = ChatSelector.GetChat(reader);
                    // Column 0 is the chatId alias, that is message_relations.chat_id.
                    chat.Id = reader.GetGuid(0);
                    var message = MessageSelector.GetMessage(reader);
                    // chats.id is not in the select list, so "id" resolves to the message row
                    // brought in by last_msg.*.
                    message.Id = (Guid)reader["id"];

                    var chatInfo = new DChatInfo
                    {
                        Chat = chat,
                        UnreadMessagesNumber = Convert.ToInt32(reader["count"]),
                        UnreadMentionsNumber = Convert.ToInt32(reader["mentions_count"]),
                        LastMessage = message,
                    };

                    result.Add(chatInfo);
                }
                return result;
            }
        }
    }
}
