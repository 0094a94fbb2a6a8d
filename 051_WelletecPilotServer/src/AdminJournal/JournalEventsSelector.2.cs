/*
 * Builds and runs the filtered, newest-first query for admin events. Each call rebuilds the SQL
 * text from a base "where 1=1", so every filter can be appended as "AND ...". It also clears and
 * re-adds the parameters on the one reused command, then maps each row to a DAdminAction. Because
 * the command and builder are instance fields, one selector must serve one query at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Text;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.AdminJournal
{
    class JournalEventsSelector : IDisposable
    {
        private readonly SQLiteCommand _command;
        private StringBuilder _commandTextBuilder;
        private const string SELECT_SQL_PART = @"select * from [admin_events] where 1=1";

        public JournalEventsSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection);
        }

        /// <summary>
        /// A filter is left out when its input is missing: a null or empty user name or IP, a
        /// missing date, a null or empty kind list, or a null or zero fromId. The ORDER BY and
        /// LIMIT are always appended last.
        /// </summary>
        public async Task<List<DAdminAction>> GetAdminActionsAsync(string userName, string ip, DateTime? startDate, DateTime? endDate, AdminEventKind[] events, ulong? fromId, int count)
        {
            _commandTextBuilder = new StringBuilder(SELECT_SQL_PART);
            _command.Parameters.Clear();

            if (!string.IsNullOrEmpty(userName))
                AddUserNameFilter(userName);

            if (!string.IsNullOrEmpty(ip))
                AddIpFilter(ip);

            if (startDate.HasValue)
                AddStartDateFilter(startDate.Value);

            if (endDate.HasValue)
                AddEndDateFilter(endDate.Value);

            if (events != null && events.Length > 0)
                AddActionTypeFilter(events);

            if (fromId.HasValue && fromId.Value > 0)
                AddStartIndexFilter(fromId.Value);

            AddCountFilter(count);

            _command.CommandText = _commandTextBuilder.ToString();

            var result = new List<DAdminAction>();

            using (var reader = await _command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    var action = GetAdminAction(reader);
                    result.Add(action);
                }
            }

            return result;
        }

        /// <summary>
        /// A NULL additional_info comes back as DBNull, which the as-cast turns into null.
        /// </summary>
        private DAdminAction GetAdminAction(DbDataReader reader)
        {
            var json = reader["additional_info"] as byte[];
            var eventKind = (AdminEventKind) Convert.ToInt32(reader["event_kind"]);
            var id = Convert.ToUInt64(reader["id"]);
            var ip = reader["ip"].ToString();
            var dateTime = (DateTime) reader["server_date_time_utc"];
            var userName = reader["username"].ToString();
            var result = new DAdminAction
            {
                AdditionalInfo = json,
                EventKind = eventKind,
                Id = id,
                Ip = ip,
                ServerDateTime = dateTime,
                UserName = userName,
            };
            return result;
        }

        /// <summary>
        /// count is written into the text directly. As an int it can only hold digits and a sign,
        /// and in SQLite a negative LIMIT returns all rows.
        /// </summary>
        private void AddCountFilter(int count)
        {
            _commandTextBuilder.Append($"\n ORDER BY [id] DESC \n LIMIT {count};");
        }

        /// <summary>
        /// Pages backwards by id. If a page of three returns ids 10, 9 and 8, passing 8 as fromId
        /// returns 7, 6 and 5.
        /// </summary>
        private void AddStartIndexFilter(ulong fromId)
        {
            _commandTextBuilder.Append("\n  AND id < @fromId");
            var param = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@fromId", Value = fromId };
            _command.Parameters.Add(param);
        }

        private void AddActionTypeFilter(AdminEventKind[] events)
        {
            var paramNames = new List<string>();
            for (var i = 0; i < events.Length; i++)
            {
                var paramName = $"@eventKind{i}";
                paramNames.Add(paramName);
                var param = new SQLiteParameter { DbType = DbType.Int32, ParameterName = paramName, Value = (int)events[i] };
                _command.Parameters.Add(param);
            }

            _commandTextBuilder.Append($"\n  AND event_kind IN ({string.Join(", ", paramNames)})");
        }

        /// <summary>
        /// Both date bounds are inclusive.
        /// </summary>
        private void AddEndDateFilter(DateTime endDate)
        {
            _commandTextBuilder.Append("\n  AND server_date_time_utc <= @endDate");
            var param = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@endDate", Value = endDate};
            _command.Parameters.Add(param);
        }

        private void AddStartDateFilter(DateTime startDate)
        {
            _commandTextBuilder.Append("\n  AND server_date_time_utc >= @startDate");
            var param = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@startDate", Value = startDate};
            _command.Parameters.Add(param);
        }

        private void AddIpFilter(string ip)
        {
            _commandTextBuilder.Append("\n  AND ip = @ip");
            var param = new SQLiteParameter { DbType = DbType.String, ParameterName = "@ip", Value = ip };
            _command.Parameters.Add(param);
        }

        /// <summary>
        /// Matches names that start with the given text, because "%" is appended. SQLite's LIKE
        /// ignores ASCII letter case, and a "%" or "_" in the input also acts as a wildcard.
        /// </summary>
        private void AddUserNameFilter(string userName)
        {
            _commandTextBuilder.Append("\n  AND userName like @userName");
            var param = new SQLiteParameter { DbType = DbType.String, ParameterName = "@userName", Value = userName + "%" };
            _command.Parameters.Add(param);
        }

        /// <summary>
        /// Disposes only this command, not the shared connection.
        /// </summary>
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
