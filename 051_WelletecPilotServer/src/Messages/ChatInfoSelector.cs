using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core.Messages;
namespace Welletec.Pilot.Server.Messages
{
    internal class ChatInfoSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramPersonId;

        public ChatInfoSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand
            {
                CommandText = "select [chats].[id] as chatId, [chats].name as chatName, [chats].description as chatDescription, [chats].[creator_id] as chatCreator, [chats].[type] as chatType, [chats].[creation_date_utc] as creationDateUtc, " +
                              "CASE WHEN [chat_members].[person_id] IS NOT NULL THEN 1 ELSE 0 END as isMember, " +
                              "COALESCE([chat_members].[is_notifiable], 0) as is_notifiable, COALESCE([chat_members].[is_viewer_only], 1) as is_viewer_only, " +
                              "[messages].* " +
                              "from  [chats] " +
                              "inner join [messages] on [messages].id = ( select m.id from [messages] m " +
                              "where m.chat_id = [chats].[id] and " + MessageTypeHelper.GetTypesForLastMessageInChat("m.type") +
                              " order by m.date_time_server_utc desc limit 1 ) " +
                              "left join [chat_members] on [chats].[id] = [chat_members].[chat_id] and [chat_members].[person_id] = @personId and [chat_members].[is_deleted] = 0 " +
                              "where [chats].[id] = @id ;"
            };

            _paramId = new SQLiteParameter()
            {
                DbType = DbType.Guid,
                ParameterName = "@id"
            };

            _command.Parameters.Add(_paramId);

            _paramPersonId = new SQLiteParameter()
            {
                DbType = DbType.Int32,
                ParameterName = "@personId"
            };

            _command.Parameters.Add(_paramPersonId);
        }

        public async Task<NotifiableDChatInfo> ExecuteAsync(Guid id, int personId)
        {
            _paramId.Value = id;
            _paramPersonId.Value = personId;

            return await _connectionPool.ExecuteCommandAsync<NotifiableDChatInfo>(_command, async () =>
            {
                using (DbDataReader reader = await _command.ExecuteReaderAsync())
                {
                    if (!await reader.ReadAsync())
                        return null;
                    var chat = ChatSelector.GetChat(reader);
                    chat.Id = id;
                    var lastMessage = MessageSelector.GetMessage(reader);
                    lastMessage.Id = (Guid)reader["id"];
                    DChatInfo chatInfo = new DChatInfo()
                    {
                        Chat = chat,
                        LastMessage = lastMessage,
                        IsViewerOnly = Convert.ToBoolean(reader["is_viewer_only"]),
                    };
                    return new NotifiableDChatInfo()
                    {
                        DChatInfo = chatInfo,
                        IsNotifiable = Convert.ToBoolean(reader["is_notifiable"]),
                        IsMember = Convert.ToBoolean(reader["isMember"]),
                    };
                }
            });
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
