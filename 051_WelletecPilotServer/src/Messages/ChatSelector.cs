using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Messages
{
    public class ChatSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public ChatSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand
            {
                CommandText = "SELECT  [chats].name as chatName, [chats].description as chatDescription, [chats].[creator_id] as chatCreator, [chats].[type] as chatType, [chats].[creation_date_utc] as creationDateUtc FROM [chats] WHERE id = ?"
            };

            _paramId = new SQLiteParameter
            {
                DbType = DbType.Guid
            };

            _command.Parameters.Add(_paramId);
        }

        public async Task<DChat> ExecuteAsync(Guid id)
        {
            _paramId.Value = id;

            return await _connectionPool.ExecuteCommandAsync<DChat>(_command, async () =>
            {
                using (DbDataReader reader = await _command.ExecuteReaderAsync())
                {
                    if (!await reader.ReadAsync())
                        return null;

                    var chat = GetChat(reader);        
                    chat.Id = id;

                    return chat;
                }
            });
        }

        public static DChat GetChat(DbDataReader reader)
        {
            var chat = new DChat()
            {
                CreatorId = Convert.ToInt32(reader["chatCreator"]),
                Name = reader["chatName"].ToString(),
                Description = reader["chatDescription"].ToString(),
                Type = (ChatKind)Convert.ToInt32(reader["chatType"]),
                CreationDateUtc = (DateTime)reader["creationDateUtc"],
            };
            return chat;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
