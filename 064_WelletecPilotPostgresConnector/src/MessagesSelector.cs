/*
 * Reads one chat's messages through a single Npgsql command that is built and given its four
 * parameters once in the constructor. On each SelectAsync call the parameters are refilled and
 * only the sort direction is rewritten into the text. Each row becomes a DMessage through
 * MessageSelector.GetMessage, so the selected columns must stay as that reader expects. The
 * command is bound to the connection passed in and is released by Dispose.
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
    /// Pages through one chat's messages in the window (dateFrom, dateTo] by server time, newest
    /// first unless ascending order is asked for.
    /// </summary>
    public class MessagesSelector : IDisposable
    {
        /// <summary>
        /// {0} takes the sort word. The window excludes dateFrom and includes dateTo, so a message
        /// stamped exactly at dateFrom is left out.
        /// </summary>
        private const string COMMAND_FORMAT =
            "select id, data, creator_id, date_time_server_utc, date_time_local_utc, chat_id, related_message_id, type " +
            "from messages where chat_id = @chatId and date_time_server_utc > @dateFrom and date_time_server_utc <= @dateTo " +
            "order by date_time_server_utc {0} limit @limit";

        /// <summary>
        /// The command and its parameters are shared by every call, so one instance serves one call
        /// at a time.
        /// </summary>
        private readonly NpgsqlCommand _command;
        private readonly NpgsqlParameter _paramChatId;
        private readonly NpgsqlParameter _paramFromDate;
        private readonly NpgsqlParameter _paramToDate;
        private readonly NpgsqlParameter _paramLimit;

        public MessagesSelector(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand { Connection = connection };
            _paramChatId = new NpgsqlParameter { ParameterName = "@chatId", DbType = DbType.Guid };
            _paramFromDate = new NpgsqlParameter { ParameterName = "@dateFrom", DbType = DbType.DateTime };
            _paramToDate = new NpgsqlParameter { ParameterName = "@dateTo", DbType = DbType.DateTime };
            _paramLimit = new NpgsqlParameter { ParameterName = "@limit", DbType = DbType.Int32 };
            _command.Parameters.Add(_paramChatId);
            _command.Parameters.Add(_paramFromDate);
            _command.Parameters.Add(_paramToDate);
            _command.Parameters.Add(_paramLimit);
        }

        /// <summary>
        /// maxCount becomes the SQL limit; for example, descendingOrder true with maxCount 50 gives
        /// the 50 newest messages of the window, newest first.
        /// </summary>
        public async Task<List<DMessage>> SelectAsync(Guid chatId, DateTime dateFromUtc, DateTime dateToUtc, int maxCount, bool descendingOrder)
        {
            // Only the fixed word "desc" or "asc" goes into the text; the values are parameters.
            _command.CommandText = string.Format(COMMAND_FORMAT, descendingOrder ? "desc" : "asc");
            _paramChatId.Value = chatId;
            _paramFromDate.Value = dateFromUtc;
            _paramToDate.Value = dateToUtc;
            _paramLimit.Value = maxCount;

            var result = new List<DMessage>();
            // The reader is disposed before the list is returned, which frees the connection for
            // its next command.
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
