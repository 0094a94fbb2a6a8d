/*
 * Stores a message in the messages table only if no row with its id exists yet. An existing
 * message is left unchanged, so repeating a call for the same id has no effect. Parameters are
 * created once in the constructor and attached to the inherited command, and UpdateAsync fills
 * them from a DMessage and executes. Absent optional values (Data, ServerDate, RelatedMessageId)
 * are turned into SQL NULL.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class MessageUpdater : DisposableCommandBase
    {
        /// <summary>
        /// INSERT ... SELECT ... WHERE NOT EXISTS inserts either one row or none. There is no ON
        /// CONFLICT clause, so nothing on an existing row is ever updated.
        /// </summary>
        const string COMMAND =
            "INSERT INTO messages (id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type) " +
            "SELECT @id, @data, @creatorId, @dateTimeServer, @dateTimeLocal, @chatId, @relatedMessageId, @type " +
            "WHERE NOT EXISTS(SELECT 1 FROM messages WHERE id = @id);";

        private readonly NpgsqlParameter _paramId;
        private readonly NpgsqlParameter _paramData;
        private readonly NpgsqlParameter _paramCreator;
        private readonly NpgsqlParameter _paramDateTimeServer;
        private readonly NpgsqlParameter _paramDateTimeLocal;
        private readonly NpgsqlParameter _paramChat;
        private readonly NpgsqlParameter _paramRelatedMessage;
        private readonly NpgsqlParameter _paramType;

        public MessageUpdater(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter { DbType = System.Data.DbType.Guid, ParameterName = "@id" };
            _paramData = new NpgsqlParameter { DbType = System.Data.DbType.Binary, ParameterName = "@data" };
            _paramCreator = new NpgsqlParameter { DbType = System.Data.DbType.Int32, ParameterName = "@creatorId" };
            // Both dates use NpgsqlDbType.TimestampTz, so they are sent as timestamps with time
            // zone.
            _paramDateTimeServer = new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.TimestampTz, ParameterName = "@dateTimeServer" };
            _paramDateTimeLocal = new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.TimestampTz, ParameterName = "@dateTimeLocal" };
            _paramChat = new NpgsqlParameter { DbType = System.Data.DbType.Guid, ParameterName = "@chatId" };
            _paramRelatedMessage = new NpgsqlParameter { DbType = System.Data.DbType.Guid, ParameterName = "@relatedMessageId" };
            _paramType = new NpgsqlParameter { DbType = System.Data.DbType.Int16, ParameterName = "@type" };
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramCreator);
            _command.Parameters.Add(_paramDateTimeServer);
            _command.Parameters.Add(_paramDateTimeLocal);
            _command.Parameters.Add(_paramChat);
            _command.Parameters.Add(_paramRelatedMessage);
            _command.Parameters.Add(_paramType);
        }

        public async Task UpdateAsync(DMessage obj)
        {
            _paramId.Value = obj.Id;
            if (obj.Data != null)
            {
                _paramData.Value = obj.Data;
            }
            else
            {
                _paramData.Value = DBNull.Value;
            }
            _paramCreator.Value = obj.CreatorId;
            // Casting ServerDate to object lets ?? replace a missing server date with
            // DBNull.Value, storing NULL in date_time_server_utc. LocalDate on the next line has
            // no such handling.
            _paramDateTimeServer.Value = (object)obj.ServerDate ?? DBNull.Value;
            _paramDateTimeLocal.Value = obj.LocalDate;
            _paramChat.Value = obj.ChatId;
            // A null RelatedMessageId is sent as DBNull.Value, so the message is stored without a
            // related message.
            if (obj.RelatedMessageId != null)
            {
                _paramRelatedMessage.Value = obj.RelatedMessageId;
            }
            else
            {
                _paramRelatedMessage.Value = DBNull.Value;
            }
            // Type is stored as its numeric enum value.
            _paramType.Value = (int)obj.Type;
            await _command.ExecuteNonQueryAsync();
        }
    }
}
