/*
 * Returns the newest messages across all chats whose server time falls in a given range, capped at
 * a count. Each row is mapped through MessageSelector.GetMessage. The three parameters are created
 * once and overwritten on each SelectAsync call.
 */
using Welletec.Pilot.DataClasses;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class MessagesAllRangeSelector
        : DisposableCommandBase
    {
        private readonly NpgsqlParameter _paramFromDate;
        private readonly NpgsqlParameter _paramToDate;
        private readonly NpgsqlParameter _paramLimit;

        private const string COMMAND = "select id, data, creator_id, date_time_server_utc, " +
        "date_time_local_utc, chat_id, related_message_id, type " +
                            "from messages " +
                            "where ( date_time_server_utc > @dateFrom and date_time_server_utc <= @dateTo ) " +
                            "order by date_time_server_utc desc limit @limit";

        public MessagesAllRangeSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramFromDate = new NpgsqlParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateFrom"
            };

            _paramToDate = new NpgsqlParameter
            {
                DbType = DbType.DateTime,
                ParameterName = "@dateTo"
            };

            _paramLimit = new NpgsqlParameter
            {
                DbType = DbType.Int32,
                ParameterName = "@limit"
            };

            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramToDate);
            _command.Parameters.Add(_paramLimit);
        }

        public async Task<List<DMessage>> SelectAsync(DateTime dateFromUtc, DateTime dateToUtc, int maxCount)
        {
            _paramToDate.Value = dateToUtc;
            _paramFromDate.Value = dateFromUtc;
            _paramLimit.Value = maxCount;

            var result = new List<DMessage>();
            using (var reader = await _command.ExecuteReaderAsync())
                while (await reader.ReadAsync())
                {
                    var message = MessageSelector.GetMessage(reader);
                    result.Add(message);
                }

            // The list is newest first and is empty when nothing falls in the range.
            return result;
        }


    }
}
