using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace Welletec.Pilot.Server.Messages
{
    /// <summary>
    /// Same query shape as RelatedChatsSelector, but across every object for one relation type and
    /// without the membership columns. Calls on one instance must not overlap, since they share the
    /// command's parameter values.
    /// </summary>
    class AllRelatedChatsSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramPersonId;
        private readonly SQLiteParameter _paramRelationType;


        public AllRelatedChatsSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // Nothing limits the relation to one object, so a chat linked to several objects by
            // the same type comes back once per relation row. Only chats where the person is an
            // active member, or system chats, pass the filter. The inner join drops any chat with
            // no message of the last-message types.
            _command = new SQLiteCommand
            {
                CommandText =
                    "select " +
                        "[relations].[chat_id] as chatId, " +
                        "[chats].name as chatName, " +
                        "[chats].description as chatDescription, " +
                        "[chats].[creator_id] as chatCreator, " +
                        "[chats].[type] as chatType, " +
                        "[chats].[creation_date_utc] as creationDateUtc, " +
                        "[messages].*, " +
                        "(select count(1) from message_person where [chat_id] =  [chats].[id] and [person_id] = @personId and [mark_as_unread] = 1 ) as count, " +
                        "(select count(1) from message_person where " +
                        "[chat_id] =  [chats].[id] and " +
                        "[person_id] = @personId and " +
                        "[mark_as_unread] = 1 and " +
                        "[is_mention] = 1 " +
                        ") as mentions_count " +
                     "from [relations] " +
                    "inner join [chats] on [chats].id = chatId " +
                    "left join [chat_members] on [chat_members].[chat_id] = chatId and chat_members.person_id = @personId and [chat_members].is_deleted = 0 " +
                    "inner join [messages] on [messages].id = ( " +
                        "select m.id " +
                        "from [messages] m " +
                        "where m.chat_id = [chats].[id] and  " + MessageTypeHelper.GetTypesForLastMessageInChat("m.type") + " " +
                        " order by m.date_time_server_utc desc limit 1 ) " +
                    "where [relations].[type] = @relationType and "
                    + $"( [chat_members].[chat_id] is not null " 
                        + $" or chatType = {(int)ChatKind.System})"

            };
            _paramPersonId = new SQLiteParameter(DbType.Int32) { ParameterName = "@personId" };
            _paramRelationType = new SQLiteParameter(DbType.Int16) { ParameterName = "@relationType" };
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramRelationType);
        }

        public void Dispose()
        {
            _command.Dispose();
        }

        public async Task<List<DChatInfo>> SelectAsync(int personId, ChatRelationType type)
        {
            _paramPersonId.Value = personId;
            _paramRelationType.Value = (int)type;
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                using var reader = await _command.ExecuteReaderAsync();
                var result = new List<DChatInfo>();
                while (await reader.ReadAsync())
                {
                    var chat = ChatSelector.GetChat(reader);
                    chat.Id = reader.GetGuid(0);
                    var lastMessage = MessageSelector.GetMessage(reader);
                    lastMessage.Id = (Guid)reader["id"];
                    // IsViewerOnly keeps its default here, because this query selects no
                    // chat_members columns.
                    var chatInfo = new DChatInfo
                    {
                        Chat = chat,
                        UnreadMessagesNumber = Convert.ToInt32(reader["count"]),
                        UnreadMentionsNumber = Convert.ToInt32(reader["mentions_count"]),
                        LastMessage = lastMessage,
                    };
                    result.Add(chatInfo);
                }
                return result;
            });
        }
    }
}
