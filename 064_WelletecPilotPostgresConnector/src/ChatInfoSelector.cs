/*
 * Reads one chat for one person with a single reusable parameterised query. The query returns the
 * chat's columns, its newest last-message-type message and the person's membership flags.
 * ChatSelector.GetChat and MessageSelector.GetMessage turn that row into a chat and a message. The
 * result wraps them with the membership values.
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
    /// Selects one chat with its last message and the person's membership flags. A person who is
    /// no live member gets IsMember false, IsNotifiable false and IsViewerOnly true. The unread
    /// counters and relations are filled by the caller.
    /// </summary>
    public class ChatInfoSelector : IDisposable
    {
        /// <summary>
        /// One command serves every call, and each call overwrites the shared parameter values, so
        /// a call must finish before the next starts.
        /// </summary>
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramId;
        private readonly NpgsqlParameter _paramPersonId;

        public ChatInfoSelector(NpgsqlConnection connection)
        {
            // The lateral inner join drops a chat that has no message of a last-message type. The
            // left join keeps the chat when the person has no live membership row, and the
            // COALESCE defaults then apply. last_msg.* exposes the message columns under their own
            // names for GetMessage, while the chat columns use aliases that GetChat reads.
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "select " +
                              "chats.id as chatId, chats.name as chatName, chats.description as chatDescription, " +
                              "chats.creator_id as chatCreator, chats.type as chatType, chats.creation_date_utc as creationDateUtc, " +
                              "CASE WHEN chat_members.person_id IS NOT NULL THEN true ELSE false END as isMember, " +
                              "COALESCE(chat_members.is_notifiable, false) as is_notifiable, " +
                              "COALESCE(chat_members.is_viewer_only, true) as is_viewer_only, " +
                              "last_msg.* " +
                              "from chats " +
                              "inner join lateral ( " +
                              "select m.* from messages m where m.chat_id = chats.id and " +
                              MessageTypeHelper.GetTypesForLastMessageInChat("m.type") +
                              " order by m.date_time_server_utc desc limit 1 " +
                              ") as last_msg on true " +
                              "left join chat_members on chat_members.chat_id = chats.id and chat_members.person_id = @personId and chat_members.is_deleted = false " +
                              "where chats.id = @id"
            };
            _paramId = new NpgsqlParameter { ParameterName = "@id", DbType = DbType.Guid };
            _paramPersonId = new NpgsqlParameter { ParameterName = "@personId", DbType = DbType.Int32 };
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramPersonId);
        }

        /// <summary>
        /// Returns null when the chat does not exist or has no message yet.
        /// </summary>
        public async Task<NotifiableDChatInfo> SelectAsync(Guid id, int personId)
        {
            _paramId.Value = id;
            _paramPersonId.Value = personId;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                if (!await reader.ReadAsync())
                    return null;
                // The row's "id" column is the last message's id, so the chat id is taken from the
                // argument.
                var chat = ChatSelector.GetChat(reader);
                chat.Id = id;
                var message = MessageSelector.GetMessage(reader);
                var chatInfo = new DChatInfo
                {
                    Chat = chat,
                    LastMessage = message,
                    IsViewerOnly = (bool)reader["is_viewer_only"]
                };
                // IsMember is true only when a live membership row for the person was joined; the
                // unread counters keep their defaults.
                return new NotifiableDChatInfo
                {
                    DChatInfo = chatInfo,
                    IsNotifiable = (bool)reader["is_notifiable"],
                    IsMember = (bool)reader["isMember"]
                };
            }
        }

        /// <summary>
        /// Only the command is disposed; the connection passed in is not closed here.
        /// </summary>
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
