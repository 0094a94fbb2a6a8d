/*
 * Builds and runs a filtered select over admin_events, newest first, on one command whose text and
 * parameters are rebuilt on every call. Each filter that is present appends an AND clause and a
 * matching parameter to a base query that starts with "where 1=1", so clauses can be added in any
 * order. The ORDER BY and LIMIT part is always appended last. Rows are mapped to DAdminAction in
 * the order the reader returns them. Because the builder and command are instance state, one
 * instance must not run two queries at the same time.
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
        /// <summary>
        /// Rebuilt for each query and kept as a field so the Add*Filter helpers can append to it.
        /// </summary>
        private StringBuilder _commandTextBuilder;
        private const string SELECT_SQL_PART = @"select * from [admin_events] where 1=1";

        public JournalEventsSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection);
        }

        public async Task<List<DAdminAction>> GetAdminActionsAsync(string userName, string ip, DateTime? startDate, DateTime? endDate,
            AdminEventKind[] events, ulong? fromId, int count)
        {
            _commandTextBuilder = new StringBuilder(SELECT_SQL_PART);
            // Clears the parameters of the previous query, otherwise stale names such as @ip would
            // stay bound.
            _command.Parameters.Clear();

            // Empty strings count as no filter, the same as null.
            if (!string.IsNullOrEmpty(userName)) AddUserNameFilter(userName);
            if (!string.IsNullOrEmpty(ip)) AddIpFilter(ip);
            if (startDate.HasValue) AddStartDateFilter(startDate.Value);
            if (endDate.HasValue) AddEndDateFilter(endDate.Value);
            if (events != null && events.Length > 0) AddActionTypeFilter(events);
            // A fromId of 0 means the first page. Any other value keeps only rows with smaller
            // ids, which are older than the previous page.
            if (fromId.HasValue && fromId.Value != 0) AddStartIndexFilter(fromId.Value);
            // Always appended last, because ORDER BY and LIMIT must follow the WHERE conditions.
            // Example: userName "adm", two event kinds and count 50 give "where 1=1 AND userName
            // like @userName AND event_kind IN (@eventKind0, @eventKind1) ORDER BY [id] DESC LIMIT
            // 50".
            AddCountFilter(count);

            _command.CommandText = _commandTextBuilder.ToString();

            var result = new List<DAdminAction>();
            using (var reader = await _command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    var message = GetAdminAction(reader);
                    result.Add(message);
                }
            }

            return result;
        }

        private DAdminAction GetAdminAction(DbDataReader reader)
        {
            // A NULL blob is read as DBNull, and the as-cast turns it into null.
            var additional = reader["additional_info"] as byte[];
            var ev = (AdminEventKind)Convert.ToInt32(reader["event_kind"]);
            var id = Convert.ToUInt64(reader["id"]);
            var ip = reader["ip"].ToString();
            // A direct cast, so the column must come back as a DateTime value.
            var date = (DateTime)reader["server_date_time_utc"];
            var username = reader["username"].ToString();
            var message = new DAdminAction
            {
                AdditionalInfo = additional,
                EventKind = ev,
                Id = id,
                Ip = ip,
                ServerDateTime = date,
                UserName = username
            };
            return message;
        }

        private void AddCountFilter(int count)
        {
            // count is written into the text as an integer, not bound as a parameter. In SQLite a
            // negative LIMIT means no limit.
            _commandTextBuilder.Append($"\n ORDER BY [id] DESC \n LIMIT {count};");
        }

        private void AddStartIndexFilter(ulong fromId)
        {
            _commandTextBuilder.Append("\n  AND id < @fromId");
            var startIndexParam = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@fromId", Value = fromId };
            _command.Parameters.Add(startIndexParam);
        }

        private void AddActionTypeFilter(AdminEventKind[] events)
        {
            var actionTypeNames = new List<string>();
            for (int i = 0; i < events.Length; i++)
            {
                // One parameter per kind: events with values 3 and 5 give IN (@eventKind0,
                // @eventKind1), bound to 3 and 5.
                string actionTypeName = $"@eventKind{i}";

                actionTypeNames.Add(actionTypeName);
                var param = new SQLiteParameter { DbType = DbType.Int32, ParameterName = actionTypeName, Value = (int)events[i] };
                _command.Parameters.Add(param);
            }
            _commandTextBuilder.Append($"\n  AND event_kind IN ({String.Join(", ", actionTypeNames)})");
        }

        private void AddEndDateFilter(DateTime endDate)
        {
            // Both date bounds are inclusive, so an event exactly at endDate or startDate is
            // returned.
            _commandTextBuilder.Append("\n  AND server_date_time_utc <= @endDate");
            var startDateParam = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@endDate", Value = endDate };
            _command.Parameters.Add(startDateParam);
        }

        private void AddStartDateFilter(DateTime startDate)
        {
           _commandTextBuilder.Append("\n  AND server_date_time_utc >= @startDate");
            var startDateParam = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@startDate", Value = startDate };
            _command.Parameters.Add(startDateParam);
        }

        private void AddIpFilter(string ip)
        {
            _commandTextBuilder.Append("\n  AND ip = @ip");
            var ipParam = new SQLiteParameter { DbType = DbType.String, ParameterName = "@ip", Value = ip };
            _command.Parameters.Add(ipParam);
        }

        private void AddUserNameFilter(string userName)
        {
            _commandTextBuilder.Append("\n  AND userName like @userName");
            // The trailing % makes this a prefix match, so "adm" matches "admin" and "admin2".
            // SQLite's LIKE ignores case for ASCII letters by default.
            var userNameParam = new SQLiteParameter { DbType = DbType.String, ParameterName = "@userName", Value = userName + "%" };
            _command.Parameters.Add(userNameParam);
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
