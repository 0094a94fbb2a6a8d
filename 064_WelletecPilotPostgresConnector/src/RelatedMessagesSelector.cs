/*
 * Reads every messages row whose related_message_id equals a given id, ordered by
 * date_time_server_utc, and turns each row into a DMessage with MessageSelector.GetMessage. The
 * constructor binds one command to the caller's connection. Each SelectAsync only swaps the
 * parameter value and runs that same command, so calls on one instance must be awaited one after
 * another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Lists the messages that refer to one message through related_message_id (its edits,
    /// reactions, replies and files), oldest first.
    /// </summary>
    public class RelatedMessagesSelector : IDisposable
    {
        private const string COMMAND =
            "select id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type " +
            "from messages where related_message_id = @messageId order by date_time_server_utc";

        /// <summary>
        /// Disposed in Dispose; the connection it uses stays with the caller and is not closed
        /// here.
        /// </summary>
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramMessageId;

        public RelatedMessagesSelector(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand { Connection = connection, CommandText = COMMAND };
            _paramMessageId = new NpgsqlParameter { ParameterName = "@messageId", DbType = DbType.Guid };
            _command.Parameters.Add(_paramMessageId);
        }

        public async Task<List<DMessage>> SelectAsync(Guid messageId)
        {
            _paramMessageId.Value = messageId;
            // An id with no related rows gives an empty list, never null.
            var result = new List<DMessage>();
            using (var reader = await _command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                    result.Add(MessageSelector.GetMessage(reader));
            }
            return result;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
