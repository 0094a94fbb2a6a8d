using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Messages
{
    class ChatsSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramPersonId;
        private readonly SQLiteParameter _paramFromDate;
        private readonly SQLiteParameter _paramToDate;
        private readonly SQLiteParameter _paramTopN;
        private readonly SQLiteParameter _paramSkipObjectRelated;

        public ChatsSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand
            {
                CommandText = "with last_msg as ( " +
                                  "select m.*, row_number() over ( partition by m.chat_id order by m.date_time_server_utc desc ) as rn " +
                                  "from messages m " +
                              $"where {MessageTypeHelper.GetTypesForLastMessageInChat("m.type")} " +
                              ") " +
                              "select chats.id as chatId, chats.name as chatName, chats.description as chatDescription, chats.creator_id as chatCreator, chats.type as chatType, chats.creation_date_utc as creationDateUtc, chat_members.is_notifiable as is_notifiable, " + 
                              "last_msg.*, (select count(1) from message_person where chat_id = chats.id and person_id = @personId and mark_as_unread = 1) as \"count\"," +
                              "(select count(1) from message_person where chat_id = chats.id and person_id = @personId and mark_as_unread = 1 and is_mention = 1) as mentions_count " +
                              "from chats " +
                              "inner join chat_members on chat_members.chat_id = chats.id " +
                              "inner join last_msg on last_msg.chat_id = chats.id and last_msg.rn = 1 " +
                              "where chat_members.person_id = @personId and chat_members.is_deleted = 0 and chat_members.is_viewer_only != 1 and (@skipObjectRelated = 0 or chats.type != 2) " +
                              "and last_msg.date_time_server_utc > @fromDate and last_msg.date_time_server_utc < @toDate " +
                              "order by last_msg.date_time_server_utc desc " +
                              "limit @topN;"
            };

            _paramPersonId = new SQLiteParameter()
            {
                DbType = DbType.Int32,
                ParameterName = "@personId"
            };

            _paramFromDate = new SQLiteParameter()
            {
                DbType = DbType.DateTime,
                ParameterName = "@fromDate"
            };

            _paramToDate = new SQLiteParameter()
            {
                DbType = DbType.DateTime,
                ParameterName = "@toDate"
            };

            _paramTopN = new SQLiteParameter()
            {
                DbType = DbType.Int32,
                ParameterName = "@topN"
            };

            _paramSkipObjectRelated = new SQLiteParameter()
            {
                DbType = DbType.Boolean,
                ParameterName = "@skipObjectRelated"
            };

            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramToDate);
            _command.Parameters.Add(_paramTopN);
            _command.Parameters.Add(_paramSkipObjectRelated);
        }

        public async Task<List<NotifiableDChatInfo>> ExecuteAsync(int personId, DateTime fromDateTimeServer, DateTime toDateTimeServer, int topN, bool skipObjectRelated)
        {
            _paramPersonId.Value = personId;
            _paramFromDate.Value = fromDateTimeServer;
            _paramToDate.Value = toDateTimeServer;
            _paramTopN.Value = topN;
            _paramSkipObjectRelated.Value = skipObjectRelated;

            return await _connectionPool.ExecuteCommandAsync<List<NotifiableDChatInfo>>(_command, async () =>
            {
                using (DbDataReader reader = await _command.ExecuteReaderAsync())
                {
                    var result = new List<NotifiableDChatInfo>();
                    while (await reader.ReadAsync())
                    {
                        var chat = ChatSelector.GetChat(reader);
                        chat.Id = reader.GetGuid(0);
                        var lastMessage = MessageSelector.GetMessage(reader);
                        lastMessage.Id = (Guid)reader["id"];
                        DChatInfo chatInfo = new DChatInfo()
                        {
                            Chat = chat,
                            UnreadMessagesNumber = Convert.ToInt32(reader["count"]),
                            UnreadMentionsNumber = Convert.ToInt32(reader["mentions_count"]),
                            LastMessage = lastMessage
                        };
                        result.Add(new NotifiableDChatInfo()
                        {
                            DChatInfo = chatInfo,
                            IsNotifiable = (bool)reader["is_notifiable"],
                            IsMember = true,
                        });
                    }
                    return result;
                }
            });
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
