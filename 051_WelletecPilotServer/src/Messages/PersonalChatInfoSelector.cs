using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Core.Messages;
namespace Welletec.Pilot.Server.Messages
{
    class PersonalChatInfoSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramPersonId;
        private readonly SQLiteParameter _paramCurrentPersonId;

        public PersonalChatInfoSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand
            {
                CommandText = "SELECT [chats].[id] as chatId, [chats].[name] as chatName, [chats].[description] as chatDescription, [chats].[creator_id] as chatCreator, [chats].[type] as chatType, [chats].[creation_date_utc] as creationDateUtc, [messages].* FROM [chats] " +
                              "INNER JOIN [messages] ON [messages].id = ( select m.id from [messages] m where m.chat_id = [chats].[id] and " + MessageTypeHelper.GetTypesForLastMessageInChat("m.type") + " order by m.date_time_server_utc desc limit 1 ) " +
                              "INNER JOIN [chat_members] AS [person_chats] ON [chats].id = [person_chats].chat_id AND [person_chats].person_id = @personId " +
                              "INNER JOIN [chat_members] AS [current_person_chats] ON [chats].id = [current_person_chats].chat_id AND [current_person_chats].person_id = @currentPersonId " +
                              "WHERE [chats].type = 0 ;"
            };

            _paramPersonId = new SQLiteParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@personId"
            };

            _paramCurrentPersonId = new SQLiteParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@currentPersonId"
            };
            
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramCurrentPersonId);
        }

        public async Task<DChatInfo> ExecuteAsync(int personId, int currentPersonId)
        {
            _paramPersonId.Value = personId;
            _paramCurrentPersonId.Value= currentPersonId;

            return await _connectionPool.ExecuteCommandAsync<DChatInfo>(_command, async () =>
            {
                using (DbDataReader reader = await _command.ExecuteReaderAsync())
                {
                    if (!await reader.ReadAsync())
                        return null;
                    var chat = ChatSelector.GetChat(reader);
                    chat.Id = reader.GetGuid(0);
                    var lastMessage = MessageSelector.GetMessage(reader);
                    lastMessage.Id = (Guid)reader["id"];
                    DChatInfo chatInfo = new DChatInfo()
                    {
                        Chat = chat,
                        LastMessage = lastMessage
                    };
                    return chatInfo;
                }
            });
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
