/*
 * Counts the messages of one chat whose server time lies in a range, optionally narrowed to one
 * creator and one message type. Null arguments are sent as database NULL, which switches the
 * matching filter off inside the SQL, so a single command covers every combination.
 */
using Welletec.Pilot.DataClasses;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class MessagesCountSelector
        : DisposableCommandBase
    {
        private const string COMMAND =
            "select count(1) from messages where chat_id = @chatId and date_time_server_utc > @dateFrom and date_time_server_utc <= @dateTo " +
            "and (@personId is null or creator_id = @personId)" +
            "and (@type is null or \"type\" = @type)";

        private readonly NpgsqlParameter _paramChatId;
        private readonly NpgsqlParameter _paramFromDate;
        private readonly NpgsqlParameter _paramToDate;
        private readonly NpgsqlParameter _paramPersonId;
        private readonly NpgsqlParameter _paramType;

        public MessagesCountSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramFromDate = new NpgsqlParameter
            {
                NpgsqlDbType = NpgsqlDbType.TimestampTz,
                ParameterName = "@dateFrom"
            };

            _paramToDate = new NpgsqlParameter
            {
                NpgsqlDbType = NpgsqlDbType.TimestampTz,
                ParameterName = "@dateTo"
            };

            _paramChatId = new NpgsqlParameter
            {
                DbType = DbType.Guid,
                ParameterName = "@chatId"
            };

            _paramPersonId = new NpgsqlParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@personId"
            };

            _paramType = new NpgsqlParameter
            {
                NpgsqlDbType = NpgsqlDbType.Smallint,
                ParameterName = "@type"
            };

            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramToDate);
            _command.Parameters.Add(_paramPersonId);
            _command.Parameters.Add(_paramType);
        }

        public async Task<int> SelectAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int? personId, MessageType? type = null)
        {
            _paramToDate.Value = dateToUtc;
            _paramFromDate.Value = dateFromUtc;
            _paramChatId.Value = chatId;
            // A missing personId must be set to DBNull.Value so that "@personId is null" holds;
            // otherwise the previous call's value would keep filtering by that person. Example:
            // with personId null and type null, every message of the chat in the range is counted.
            if (personId != null)
            {
                _paramPersonId.Value = personId;
            }
            else
            {
                _paramPersonId.Value = DBNull.Value;
            }
            if (type != null)
            {
                _paramType.Value = (int)type.Value;
            }
            else
            {
                _paramType.Value = DBNull.Value;
            }

            using (var reader = await _command.ExecuteReaderAsync())
            {
                // An aggregate count without GROUP BY always returns exactly one row, so this read
                // does not need to check for an empty result.
                await reader.ReadAsync();
                return reader.GetInt32(0);
            }
        }
    }
}
