/*
 * Runs one query across every chat, and its text is fixed in the constructor. MessageTypeHelper
 * pastes in the type filter for the column "type", while the two time bounds and the limit are
 * parameters refilled on each SelectAsync call. Rows are turned into DMessage by
 * MessageSelector.GetMessage, so the selected columns must stay in the shape that reader expects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Npgsql;
using Welletec.Pilot.Core.Messages;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Lists the messages of all chats that the search index loads (MessageTypeHelper) in the window
    /// (dateFrom, dateTo] by server time, oldest first, capped at limit rows.
    /// </summary>
    public class MessagesTextRangeSelector : IDisposable
    {
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramFromDate;
        private readonly NpgsqlParameter _paramToDate;
        private readonly NpgsqlParameter _paramLimit;

        public MessagesTextRangeSelector(NpgsqlConnection connection)
        {
            // The type filter is built once here, so a selector made earlier keeps the type list
            // it was built with.
            _command = new NpgsqlCommand
            {
                Connection = connection,
                CommandText = "select id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type " +
                              "from messages where date_time_server_utc > @dateFrom and date_time_server_utc <= @dateTo and " +
                              MessageTypeHelper.GetTypesToLoadInSearchSqlRequest("type") +
                              " order by date_time_server_utc limit @limit"
            };
            _paramFromDate = new NpgsqlParameter { ParameterName = "@dateFrom", DbType = DbType.DateTime };
            _paramToDate = new NpgsqlParameter { ParameterName = "@dateTo", DbType = DbType.DateTime };
            _paramLimit = new NpgsqlParameter { ParameterName = "@limit", DbType = DbType.Int32 };
            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramToDate);
            _command.Parameters.Add(_paramLimit);
        }

        /// <summary>
        /// Rows come back oldest first, so the last row of a result holds its greatest server time;
        /// with limit 100 at most 100 rows are returned.
        /// </summary>
        public async Task<List<DMessage>> SelectAsync(DateTime dateFromUtc, DateTime dateToUtc, int limit)
        {
            _paramFromDate.Value = dateFromUtc;
            _paramToDate.Value = dateToUtc;
            _paramLimit.Value = limit;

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
