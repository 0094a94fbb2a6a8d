using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Selects one message by id.
    /// </summary>
    public class MessageSelector : IDisposable
    {
        private const string COMMAND =
            "select id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type " +
            "from messages where id = @id";

        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramId;

        public MessageSelector(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand { Connection = connection, CommandText = COMMAND };
            _paramId = new NpgsqlParameter { ParameterName = "@id", DbType = DbType.Guid };
            _command.Parameters.Add(_paramId);
        }

        /// <summary>
        /// Returns null when no message has this id.
        /// </summary>
        public async Task<DMessage?> SelectAsync(Guid id)
        {
            _paramId.Value = id;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                if (!await reader.ReadAsync())
                    return null;
                return GetMessage(reader);
            }
        }

        /// <summary>
        /// Shared by the message and chat selectors: the row must expose the message columns under
        /// their own names (id, data, creator_id, date_time_server_utc, date_time_local_utc,
        /// chat_id, related_message_id, type). NULL data, server time or related_message_id stay
        /// null.
        /// </summary>
        public static DMessage GetMessage(DbDataReader reader)
        {
            return new DMessage
            {
                Id = (Guid)reader["id"],
                Data = reader["data"] as byte[],
                CreatorId = Convert.ToInt32(reader["creator_id"]),
                ServerDate = reader["date_time_server_utc"] as DateTime?,
                LocalDate = (DateTime)reader["date_time_local_utc"],
                ChatId = (Guid)reader["chat_id"],
                Type = (MessageType)Convert.ToInt32(reader["type"]),
                RelatedMessageId = reader["related_message_id"] as Guid?
            };
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
