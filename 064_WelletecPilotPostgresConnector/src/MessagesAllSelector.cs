/*
 * Reads the messages table one page at a time, ordered by server timestamp, and maps each row to a
 * DMessage. The limit and offset parameters are created once in the constructor, and each
 * ExecuteAsync call only replaces their values. GetMessage is public and static, so any reader
 * positioned on a row with these column names can use it.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Npgsql;
using System.Collections.Generic;
using System.Threading;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PostgresConnector
{
    public class MessagesAllSelector : DisposableCommandBase
    {
        private readonly NpgsqlParameter _paramLimit;
        private readonly NpgsqlParameter _paramOffset;
        private const string COMMAND = "SELECT id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type FROM {0}.messages ORDER BY date_time_server_utc LIMIT @limit OFFSET @offset";

        public MessagesAllSelector(NpgsqlConnection connection) : base(connection, COMMAND, true)
        {
            _paramLimit = new NpgsqlParameter
            {
                DbType = DbType.Int64,
                ParameterName = "@limit"
            };
            _paramOffset = new NpgsqlParameter
            {
                DbType = DbType.Int64,
                ParameterName = "@offset"
            };

            // Both parameters stay attached to the command, so later calls only need to set their
            // values.
            _command.Parameters.Add(_paramLimit);
            _command.Parameters.Add(_paramOffset);
        }

        public async Task<List<DMessage>> ExecuteAsync(long limit, long offset, CancellationToken ct)
        {
            // With limit 100 and offset 200, the query returns rows 201 through 300 in server-time
            // order.
            _paramLimit.Value = limit;
            _paramOffset.Value = offset;

            using (var reader = await _command.ExecuteReaderAsync())
            {
                var result = new List<DMessage>();
                while (await reader.ReadAsync())
                {
                    // Cancellation is checked between rows, so a page stops partway and the rows
                    // gathered so far are discarded.
                    ct.ThrowIfCancellationRequested();

                    var message = GetMessage(reader);
                    result.Add(message);
                }

                return result;
            }
        }

        public static DMessage GetMessage(NpgsqlDataReader reader)
        {
            // Data is read with as, so a value that is not a byte array becomes null. The type
            // column goes through Convert.ToInt32, so any integer width maps to the enum.
            var message = new DMessage
            {
                Id = (Guid) reader["id"],
                Data = reader["data"] as byte[],
                CreatorId = (int) reader["creator_id"],
                ServerDate = (DateTime?) reader["date_time_server_utc"],
                LocalDate = (DateTime) reader["date_time_local_utc"],
                ChatId = (Guid) reader["chat_id"],
                Type = (MessageType) Convert.ToInt32(reader["type"]),
            };

            // A SQL NULL comes back as DBNull.Value, which is not null. In that case as Guid?
            // still yields null.
            var related = reader["related_message_id"];
            if (related != null)
            {
                message.RelatedMessageId = related as Guid?;
            }
            return message;
        }
    }
}
