using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using SQLiteCommand = System.Data.SQLite.SQLiteCommand;
using SQLiteConnection = System.Data.SQLite.SQLiteConnection;
using SQLiteParameter = System.Data.SQLite.SQLiteParameter;

namespace Welletec.Pilot.Server.Messages
{
    /// <summary>
    /// Finds the personal chat (type 0) shared by two people, together with its last message.
    /// </summary>
    class PersonalChatInfoSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramPersonId;
        private readonly SQLiteParameter _paramCurrentPersonId;

        public PersonalChatInfoSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // The table is joined twice under two aliases, so a row appears only when both
            // @personId and @currentPersonId have membership rows in the chat.
            _command = new System.Data.SQLite.SQLiteCommand
            {
                CommandText = "SELECT [chats].[id] as chatId, [chats].[name] as chatName, [chats].[description] as chatDescription, [chats].[creator_id] as chatCreator," +
                              " [chats].[type] as chatType, [chats].[creation_date_utc] as creationDateUtc, [messages].*" +
                              " FROM [chats]" +
                              " INNER JOIN [messages] ON [messages].id = (" +
                              " select m.id from [messages] m where m.chat_id = [chats].[id] and " + MessageTypeHelper.GetTypesForLastMessageInChat("m.type") + " order by m.date_time_server_utc desc limit 1" +
                              " )" +
                              " INNER JOIN [chat_members] AS [person_chats] ON [chats].id = [person_chats].chat_id AND [person_chats].person_id = @personId" +
                              " INNER JOIN [chat_members] AS [current_person_chats] ON [chats].id = [current_person_chats].chat_id AND [current_person_chats].person_id = @currentPersonId" +
                              " WHERE [chats].type = 0 ;"
            };

            _paramPersonId = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@personId" };
            _paramCurrentPersonId = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@currentPersonId" };
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramCurrentPersonId);
        }

        public async Task<DChatInfo> ExecuteAsync(int personId, int currentPersonId)
        {
            _paramPersonId.Value = personId;
            _paramCurrentPersonId.Value = currentPersonId;
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                await using var reader = await _command.ExecuteReaderAsync();
                // Only the first matching row is read. Any further shared type-0 chats are
                // ignored.
                if (!await reader.ReadAsync())
                    return null;

                var chat = ChatSelector.GetChat(reader);
                // Column 0 is chatId. reader["id"] below is the message id from [messages].*.
                chat.Id = reader.GetGuid(0);
                var message = MessageSelector.GetMessage(reader);
                message.Id = (Guid)reader["id"];
                var chatInfo = new DChatInfo { Chat = chat, LastMessage = message };
                return chatInfo;
            });
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
