/*
 * Lists chats linked to one object through message_relations with a given relation type, as seen
 * by one person. Each result carries the chat, its newest message, the person's unread and mention
 * counts, and membership flags. The query follows the same shape as the one in
 * AllRelatedChatsSelector, adding an object id filter and columns for membership, notification and
 * view-only status. The constructor builds the command and its three parameters once. SelectAsync
 * assigns the values and wraps each mapped DChatInfo in a NotifiableDChatInfo.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;
using System.Collections.Generic;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PostgresConnector
{
    public class RelatedChatsSelector : IDisposable
    {
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramPersonId;
        private readonly NpgsqlParameter _paramObjId;
        private readonly NpgsqlParameter _paramRelationType;
       
        public RelatedChatsSelector(NpgsqlConnection connection)
        {
            // When the person is not a member, the left join yields nulls: isMember becomes false,
            // is_notifiable falls back to false and is_viewer_only to true. Such rows pass the
            // final filter only when chats.type = 2. For example, a person absent from
            // chat_members who looks at a type 2 chat gets false, false and true.
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "select " +
                                    "message_relations.chat_id as chatId, " +
                                    "chats.name as chatName, " +
                                    "chats.description as chatDescription, " +
                                    "chats.creator_id as chatCreator, " +
                                    "chats.type as chatType, " +
                                    "chats.creation_date_utc as creationDateUtc, " +
                                    "CASE WHEN chat_members.person_id IS NOT NULL THEN true ELSE false END as isMember, " +
                                    "COALESCE(chat_members.is_notifiable, false) as is_notifiable, " +
                                    "COALESCE(chat_members.is_viewer_only, true) as is_viewer_only, " +
                                    "last_msg.*, " +
                                    "(select count(1) from message_person where chat_id =  chats.id and person_id = @personId and mark_as_unread = true ) as count, " +
                                    "(select count(1) from message_person where chat_id =  chats.id and person_id = @personId and mark_as_unread = true and is_mention = true ) as mentions_count " +
                                "from " +
                                    "message_relations " +
                                "inner join " +
                                    "chats " +
                                "on " +
                                    "chats.id = message_relations.chat_Id " +
                                "left join " +
                                    "chat_members " +
                                "on " +
                                    "chat_members.chat_id = message_relations.chat_Id and " +
                                    "chat_members.person_id = @personId and " +
                                    "chat_members.is_deleted = false " +
                                "inner join lateral ( " +
                                "select m.* from messages m where m.chat_id = chats.id and " +
                                                    MessageTypeHelper.GetTypesForLastMessageInChat("m.type") +
                                " order by m.date_time_server_utc desc limit 1 " +
                                ") as last_msg on true " +
                                "where " +
                                    "message_relations.object_id = @objectId and " +
                                    "message_relations.type = @relationType and " +
                                "( chat_members.chat_id is not null  or chats.type = 2)"
            };

            _paramPersonId = new NpgsqlParameter { ParameterName = "@personId", DbType = DbType.Int32 };
            _paramObjId = new NpgsqlParameter { ParameterName = "@objectId", DbType = DbType.Guid };
            _paramRelationType = new NpgsqlParameter { ParameterName = "@relationType", DbType = DbType.Int16 };
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramObjId);
            _command.Parameters.Add(_paramRelationType);
        }

        public void Dispose()
        {
            _command.Dispose();
        }

        /// <summary>
        /// The rows are unordered. A chat linked to the object by several relations of this type
        /// appears once per relation.
        /// </summary>
        public async Task<List<NotifiableDChatInfo>> SelectAsync(int personId, Guid objectId, ChatRelationType type)
        {
            _paramPersonId.Value = personId;
            _paramObjId.Value = objectId;
            _paramRelationType.Value = (int)type;

            using (var reader = await _command.ExecuteReaderAsync())
            {
                var result = new List<NotifiableDChatInfo>();
                while (await reader.ReadAsync())
                {
                    var chat = ChatSelector.GetChat(reader);
                    // Column 0 is the chatId alias, that is message_relations.chat_id.
                    chat.Id = reader.GetGuid(0);
                    var message = MessageSelector.GetMessage(reader);
                    // chats.id is not selected, so "id" here is the message id coming from
                    // last_msg.*.
                    message.Id = (Guid)reader["id"];

                    var chatInfo = new DChatInfo
                    {
                        Chat = chat,
                        UnreadMessagesNumber = Convert.ToInt32(reader["count"]),
                        UnreadMentionsNumber = Convert.ToInt32(reader["mentions_count"]),
                        LastMessage = message,
                        IsViewerOnly = (bool) reader["is_viewer_only"]
                    };

                    result.Add(new NotifiableDChatInfo
                    {
                        DChatInfo = chatInfo,
                        IsNotifiable = (bool)reader["is_notifiable"],
                        IsMember = (bool) reader["isMember"],
                    });
                }
                return result;
            }
        }
    }
}
