using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using SQLiteParameter = System.Data.SQLite.SQLiteParameter;
using DMessage = Welletec.Pilot.DataClasses.DMessage;

namespace Welletec.Pilot.Server.Messages
{
    /// <summary>
    /// Select single message by id
    /// </summary>
    public class MessageSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly System.Data.SQLite.SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        /// <summary>
        /// Single positional parameter, like ChatSelector. The command is given a connection by the
        /// pool.
        /// </summary>
        public MessageSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new System.Data.SQLite.SQLiteCommand
            {
                CommandText = "SELECT data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type" +
                              " FROM [messages]" +
                              " WHERE id = ?"
            };

            _paramId = new SQLiteParameter { DbType = DbType.Guid };
            _command.Parameters.Add(_paramId);
        }
        
        /// <summary>
        /// Returns null when no message has this id.
        /// </summary>
        public async Task<DMessage> ExecuteAsync(Guid id)
        {
            _paramId.Value = id;
            var message = await _connectionPool.ExecuteCommandAsync(_command,
                async () =>
                {
                    await using var reader = await _command.ExecuteReaderAsync();
                    if (!await reader.ReadAsync())
                        return null;
                    var message = GetMessage(reader);
                    message.Id = id;
                    return message;
                });
            return message;
        }
        
        /// <summary>
        /// Shared by the chat selectors, so their queries must expose these exact column names. Id
        /// is not set here; callers assign it. Type goes through Convert.ToInt32 so that any stored
        /// integer width maps onto the enum.
        /// </summary>
        public static DMessage GetMessage(DbDataReader reader)
        {
            var message = new DMessage();
            message.Data = reader["data"] as byte[];
            message.CreatorId = (int)reader["creator_id"];
            message.ServerDate = reader["date_time_server_utc"] as DateTime?;
            message.LocalDate = (DateTime)reader["date_time_local_utc"];
            message.ChatId = (Guid)reader["chat_id"];
            message.Type = (MessageType)Convert.ToInt32((reader["type"]));
            var id = reader["related_message_id"];
            if (id != null)
            {
                // "as Guid?" leaves RelatedMessageId null for any value that is not a Guid.
                message.RelatedMessageId = id as Guid?;
            }
            return message;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
