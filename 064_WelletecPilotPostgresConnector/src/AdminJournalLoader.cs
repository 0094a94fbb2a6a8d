/*
 * Reads admin journal rows from config.admin_events, newest first, with optional filters.
 * GetAdminActions starts a fresh SQL text from the fixed select, and each filter helper appends
 * its own AND clause and adds a bound parameter to the one shared command. The ORDER BY and LIMIT
 * clause is appended last, the text is assigned to the command, and GetAdminAction maps each
 * returned row to a DAdminAction. Passing the lowest id of one page as fromId returns the next,
 * older page.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Welletec.Pilot.PostgresConnector
{
    public class AdminJournalLoader : IDisposable
    {
        /// <summary>
        /// Bound to the caller's connection; this class never opens or closes that connection.
        /// </summary>
        private readonly NpgsqlCommand _command;
        /// <summary>
        /// Rebuilt on every GetAdminActions call, so the Add*Filter helpers can only run after that
        /// method has created it.
        /// </summary>
        private StringBuilder? _commandTextBuilder;

        /// <summary>
        /// The always-true 1=1 condition lets every optional filter begin with AND without checking
        /// whether a condition came before it.
        /// </summary>
        private const string SELECT_SQL_PART = "select * from config.admin_events where 1=1";

        public AdminJournalLoader(NpgsqlConnection connection)
        {
            _command = new NpgsqlCommand();
            _command.Connection = connection;
        }
        public List<DAdminAction> GetAdminActions(string? userName, string? ip, DateTime? startDate, DateTime? endDate, AdminEventKind[]? events, ulong? fromId, int count)
        {
            _commandTextBuilder = new StringBuilder(SELECT_SQL_PART);
            if (!string.IsNullOrEmpty(userName))
            {
                AddUserNameFilter(userName);
            }

            if (!string.IsNullOrEmpty(ip))
            {
                AddIpFilter(ip);
            }

            if (startDate.HasValue)
            {
                AddStartDateFilter(startDate.Value);
            }

            if (endDate.HasValue)
            {
                AddEndDateFilter(endDate.Value);
            }

            if (events != null && events.Length > 0)
            {
                AddActionTypeFilter(events);
            }

            // A fromId of 0 is treated as no starting point, so the first page can be requested
            // with either 0 or null.
            if (fromId.HasValue && fromId.Value > 0)
            {
                AddStartIndexFilter(fromId.Value);
            }

            // Must come after every AND condition, because ORDER BY and LIMIT end the statement.
            AddCountFilter(count);


            _command.CommandText = _commandTextBuilder.ToString();

            var result = new List<DAdminAction>();

            using (var reader = _command.ExecuteReader(CommandBehavior.Default))
            {
                // Rows arrive in descending id order and are added to the list in that order.
                while (reader.Read())
                {
                    DAdminAction user = GetAdminAction(reader);
                    result.Add(user);
                }

            }
            return result;
        }

        private DAdminAction GetAdminAction(NpgsqlDataReader reader)
        {
            // A NULL additional_info comes back as DBNull, which the as-cast turns into null.
            // ToString on a NULL ip or username gives an empty string, but the Convert calls and
            // the DateTime cast expect values to be present.
            var additionalInfo = reader["additional_info"] as byte[];
            var eventKind = (AdminEventKind)Convert.ToInt32(reader["event_kind"]);
            var id = Convert.ToUInt64(reader["id"]);
            var ip = reader["ip"].ToString();
            var serverDateTime = (DateTime)reader["server_date_time_utc"];
            var userName = reader["username"].ToString();

            return new DAdminAction
            {
                AdditionalInfo = additionalInfo,
                EventKind = eventKind,
                Id = id,
                Ip = ip,
                ServerDateTime = serverDateTime,
                UserName = userName
            };
        }

        private void AddCountFilter(int count)
        {
            // Sorting by id descending makes LIMIT keep the highest ids. For example, with ids 1
            // to 200 matching and count 50, rows 200 down to 151 come back.
            _commandTextBuilder.Append($"\n ORDER BY id DESC \n LIMIT {count};");
        }

        private void AddStartIndexFilter(ulong fromId)
        {
            // Strictly less than, so the row whose id equals fromId is excluded; after a page
            // ending at 151, fromId 151 makes the next page start at 150.
            _commandTextBuilder.Append("\n  AND id < @fromId");

            // The unsigned id is cast to long to fit the Bigint parameter type.
            var paramFromId = new NpgsqlParameter()
            {
                NpgsqlDbType = NpgsqlDbType.Bigint,
                ParameterName = "@fromId",
                Value = (long)fromId
            };
            _command.Parameters.Add(paramFromId);
        }

        private void AddActionTypeFilter(AdminEventKind[] events)
        {
            var parameters = new List<string>();
            for (int i = 0; i < events.Length; i++)
            {
                // Each kind gets its own numbered parameter. For example, three kinds give IN
                // (@eventKind0, @eventKind1, @eventKind2), and each parameter holds that kind's
                // integer value.
                string name = $"@eventKind{i}";
                parameters.Add(name);
                var paramEventKind = new NpgsqlParameter()
                {
                    DbType = DbType.Int32,
                    ParameterName = name,
                    Value = (int)events[i]
                };
                _command.Parameters.Add(paramEventKind);

            }
            _commandTextBuilder.Append($"\n  AND event_kind IN ({string.Join(", ", parameters)})");
        }

        private void AddEndDateFilter(DateTime endDate)
        {
            // Both date bounds are inclusive, so a row stamped exactly at endDate or startDate is
            // returned.
            _commandTextBuilder.Append("\n  AND server_date_time_utc <= @endDate");

            var paramEndDate = new NpgsqlParameter()
            {
                DbType = DbType.DateTime,
                ParameterName = "@endDate",
                Value = endDate
            };
            _command.Parameters.Add(paramEndDate);
        }

        private void AddStartDateFilter(DateTime startDate)
        {
            _commandTextBuilder.Append("\n  AND server_date_time_utc >= @startDate");
            var paramStartDate = new NpgsqlParameter()
            {
                DbType = DbType.DateTime,
                ParameterName = "@startDate",
                Value = startDate
            };
            _command.Parameters.Add(paramStartDate);
        }

        private void AddIpFilter(string ip)
        {
            // The column is cast to text so it can be compared with the string parameter; unlike
            // the user-name filter, this is an exact match.
            _commandTextBuilder.Append("\n  AND ip::text = @ip");
            var paramIp = new NpgsqlParameter()
            {
                DbType = DbType.String,
                ParameterName = "@ip",
                Value = ip
            };
            _command.Parameters.Add(paramIp);
        }

        private void AddUserNameFilter(string userName)
        {
            // Prefix match: the % appended to the value means "adm" matches "admin" and "adm2".
            // Any % or _ inside userName also acts as a LIKE wildcard.
            _commandTextBuilder.Append("\n  AND userName like @userName");
            var paramUserName = new NpgsqlParameter()
            {
                DbType = DbType.String,
                ParameterName = "@userName",
                Value = userName + "%"
            };
            _command.Parameters.Add(paramUserName);
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
