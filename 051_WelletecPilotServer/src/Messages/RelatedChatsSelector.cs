using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.Messages
{
    /// <summary>
    /// Loads the chats linked to one object by one relation type, as seen by one person. One
    /// prepared command is reused, so calls on one instance must not overlap: each call writes the
    /// shared parameter values before running it.
    /// </summary>
    class RelatedChatsSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramPersonId;
        private readonly SQLiteParameter _paramObjId;
        private readonly SQLiteParameter _paramRelationType;


        public RelatedChatsSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // Rows come back only when the person is an active member or the chat is a system
            // chat. For a non-member the left join yields nulls, so isMember is 0, is_notifiable
            // falls back to 0 and is_viewer_only to 1. The inner join on the newest message of the
            // listed types drops any chat that has no such message.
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
                        "CASE WHEN [chat_members].[person_id] IS NOT NULL THEN 1 ELSE 0 END as isMember, " +
                        "COALESCE([chat_members].[is_notifiable], 0) as is_notifiable, " +
                        "COALESCE([chat_members].[is_viewer_only], 1) as is_viewer_only, " +
                        "[messages].*, " +
                        "(select count(1) from message_person where [chat_id] =  [chats].[id] and" +
                        "[person_id] = @personId and" +
                        "[mark_as_unread] = 1 " +
                        ") as count, " +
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
                        "where m.chat_id = [chats].[id] and " + MessageTypeHelper.GetTypesForLastMessageInChat("m.type") +  
                        " order by m.date_time_server_utc desc limit 1 ) " +
                    "where [relations].[object_id] = @objectId and [relations].[type] = @relationType and " 
                    + $"( [chat_members].[chat_id] is not null " 
                        + $" or chatType = {(int)ChatKind.ObjectRelated})"
            };
            _paramPersonId = new SQLiteParameter(DbType.Int32) { ParameterName = "@personId" };
            _paramObjId = new SQLiteParameter(DbType.Guid) { ParameterName = "@objectId" };
            _paramRelationType = new SQLiteParameter(DbType.Int16) { ParameterName = "@relationType" };
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramObjId);
            _command.Parameters.Add(_paramRelationType);
        }

        public void Dispose()
        {
            _command.Dispose();
        }

        public async Task<List<NotifiableDChatInfo>> SelectAsync(int personId, Guid objectId, ChatRelationType type)
        {
            _paramPersonId.Value = personId;
            _paramObjId.Value = objectId;
            _paramRelationType.Value = (int)type;
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                using var reader = await _command.ExecuteReaderAsync();
                var result = new List<NotifiableDChatInfo>();
                while (await reader.ReadAsync())
                {
                    var chat = ChatSelector.GetChat(reader);
                    // The chat id is read from column 0, which is relations.chat_id, the first
                    // column selected.
                    chat.Id = reader.GetGuid(0);
                    var lastMessage = MessageSelector.GetMessage(reader);
                    lastMessage.Id = (Guid)reader["id"];
                    // Both counts cover only this person's message_person rows still marked
                    // unread. mentions_count is the part of those flagged as mentions, so it never
                    // exceeds count.
                    var chatInfo = new DChatInfo
                    {
                        Chat = chat,
                        UnreadMessagesNumber = Convert.ToInt32(reader["count"]),
                        UnreadMentionsNumber = Convert.ToInt32(reader["mentions_count"]),
                        LastMessage = lastMessage,
                        IsViewerOnly = Convert.ToBoolean(reader["is_viewer_only"])
                    };
                    result.Add(new NotifiableDChatInfo
                    {
                        DChatInfo = chatInfo,
                        IsNotifiable = Convert.ToBoolean(reader["is_notifiable"]),
                        IsMember = Convert.ToBoolean(reader["isMember"])
                    });
                }
                return result;
            });
        }
    }
}
