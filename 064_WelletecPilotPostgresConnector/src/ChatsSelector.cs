using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Builds one person's chat list, newest activity first, with unread and mention counts and the
    /// last message of each chat. Only chats whose last message falls inside the window
    /// (fromDate, toDate) are listed, at most topN of them; the person must be a live member and
    /// not a viewer only. With skipObjectRelated, chats tied to objects (ChatKind.ObjectRelated)
    /// are left out.
    /// </summary>
    public class ChatsSelector : IDisposable
    {
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramPersonId;
        private readonly NpgsqlParameter _paramFromDate;
        private readonly NpgsqlParameter _paramToDate;
        private readonly NpgsqlParameter _paramTopN;
        private readonly NpgsqlParameter _paramSkipObjectRelated;

        public ChatsSelector(NpgsqlConnection connection)
        {
            // The lateral subquery takes each chat's newest message of a last-message type; the
            // window is applied to that message, so a chat whose newest message is later than
            // toDate is not listed with an older one.
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "select " +
                              "chats.id as chatId, chats.name as chatName, chats.description as chatDescription, " +
                              "chats.creator_id as chatCreator, chats.type as chatType, chats.creation_date_utc as creationDateUtc, " +
                              "chat_members.is_notifiable as is_notifiable, " +
                              "last_msg.*, " +
                              "(select count(1) from message_person where chat_id = chats.id and person_id = @personId and mark_as_unread = true) as count, " +
                              "(select count(1) from message_person where chat_id = chats.id and person_id = @personId and mark_as_unread = true and is_mention = true) as mentions_count " +
                              "from chats " +
                              "inner join chat_members on chat_members.chat_id = chats.id " +
                              "inner join lateral ( " +
                              "select m.* from messages m where m.chat_id = chats.id and " +
                              MessageTypeHelper.GetTypesForLastMessageInChat("m.type") +
                              " order by m.date_time_server_utc desc limit 1 " +
                              ") as last_msg on true " +
                              "where chat_members.person_id = @personId and chat_members.is_deleted = false " +
                              "and chat_members.is_viewer_only is distinct from true " +
                              $"and (@skipObjectRelated = false or chats.type <> {(int)ChatKind.ObjectRelated}) " +
                              "and last_msg.date_time_server_utc > @fromDate and last_msg.date_time_server_utc < @toDate " +
                              "order by last_msg.date_time_server_utc desc " +
                              "limit @topN"
            };
            _paramPersonId = new NpgsqlParameter { ParameterName = "@personId", DbType = DbType.Int32 };
            _paramFromDate = new NpgsqlParameter { ParameterName = "@fromDate", DbType = DbType.DateTime };
            _paramToDate = new NpgsqlParameter { ParameterName = "@toDate", DbType = DbType.DateTime };
            _paramTopN = new NpgsqlParameter { ParameterName = "@topN", DbType = DbType.Int32 };
            _paramSkipObjectRelated = new NpgsqlParameter { ParameterName = "@skipObjectRelated", DbType = DbType.Boolean };
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramToDate);
            _command.Parameters.Add(_paramTopN);
            _command.Parameters.Add(_paramSkipObjectRelated);
        }

        public async Task<List<NotifiableDChatInfo>> SelectAsync(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated)
        {
            _paramPersonId.Value = personId;
            _paramFromDate.Value = fromDateTimeServer;
            _paramToDate.Value = toDateTimeServer;
            _paramTopN.Value = topN;
            _paramSkipObjectRelated.Value = skipObjectRelated;

            var result = new List<NotifiableDChatInfo>();
            using (var reader = await _command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    // Column 0 is the chat key; "id" in this row is the last message's id.
                    var chat = ChatSelector.GetChat(reader);
                    chat.Id = reader.GetGuid(0);
                    var message = MessageSelector.GetMessage(reader);
                    var chatInfo = new DChatInfo
                    {
                        Chat = chat,
                        UnreadMessagesNumber = Convert.ToInt32(reader["count"]),
                        UnreadMentionsNumber = Convert.ToInt32(reader["mentions_count"]),
                        LastMessage = message
                    };
                    // The inner join on a live membership row makes the person a member.
                    result.Add(new NotifiableDChatInfo
                    {
                        DChatInfo = chatInfo,
                        IsNotifiable = (bool)reader["is_notifiable"],
                        IsMember = true
                    });
                }
            }
            return result;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
