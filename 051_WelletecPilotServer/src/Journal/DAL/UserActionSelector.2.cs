/*
 * Builds and runs the journal query for user actions. An inner subquery selects ids from
 * user_actions using whichever filters are supplied, ordered newest first and capped by LIMIT. The
 * outer query joins those ids back to user_actions to read the full rows. Each Select call
 * rebuilds the text and the parameter list on one reused command, so a single instance must not
 * run two Selects at the same time. GetUserAction then maps each row to a DUserAction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Text;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Journal.DAL
{
    internal class UserActionSelector : IDisposable
    {
        /// <summary>
        /// {0} receives the filtered id subquery. The outer query reads the wide columns only for
        /// the ids that subquery kept. It sorts again by id because a join does not keep the
        /// subquery's order.
        /// </summary>
        private const string SELECT_SQL_PART = @"SELECT
	    [id],
	    [person_id],
	    [ip],
	    [server_date_time],
	    [changeset_id],
	    [event_kind],
        [object_id],
        [object_type],
	    [object_title],
	    [additional_info],
	    [error_string],
        [plugin_additional]
        FROM (
        {0}
        ) AS subquery
        JOIN [user_actions] USING (id)
        ORDER BY [id] DESC;";
        /// <summary>
        /// "1=1" lets every filter append "AND ..." without checking whether it is the first
        /// condition.
        /// </summary>
        private const string SELECT_SQL_SUBQUERY_PART = @"select [id]
	    from [user_actions]
	    where 1=1";
        private readonly SQLiteCommand _command;
        /// <summary>
        /// This field holds the subquery text only during one Select call, and the Add*Filter
        /// helpers append to it.
        /// </summary>
        private StringBuilder _commandTextBuilder;

        public UserActionSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection);
        }

        public List<DUserAction> Select(int? personId, EventKind[] eventKinds, DateTime? startDate, DateTime? endDate, ulong? fromId, int count, int[] objectTypesIds)
        {
            _commandTextBuilder = new StringBuilder(SELECT_SQL_SUBQUERY_PART);
            // Clears the parameters from the previous call so stale names and values do not stay
            // bound on the reused command.
            _command.Parameters.Clear();
            if (personId != null)
            {
                AddPersonIdFiler(personId.Value);
            }

            if (eventKinds != null && eventKinds.Length != 0)
            {
                AddActionTypeFilter(eventKinds);
            }

            if (startDate != null)
            {
                AddStartDateFilter(startDate.Value);
            }

            if (endDate != null)
            {
                AddEndDateFilter(endDate.Value);
            }

            // fromId works as a paging cursor, and 0 is treated as no cursor. For example, if the
            // last page ended at id 101, passing 101 returns the next count entries with ids below
            // 101.
            if (fromId != null && fromId.Value > 0)
            {
                AddStartIndexFilter(fromId.Value);
            }

            if (objectTypesIds != null && objectTypesIds.Length != 0)
            {
                AddObjectTypeIdFilter(objectTypesIds);
            }

            // LIMIT is always appended after every AND filter, because the ORDER BY it brings must
            // come last. count is passed through as given; in SQLite, a negative LIMIT means no
            // upper bound.
            AddCountFilter(count);

            // Only parameter names enter the SQL text. Every filter value stays in a bound
            // parameter.
            _command.CommandText = String.Format(SELECT_SQL_PART, _commandTextBuilder);
            var list = new List<DUserAction>();

            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var userAction = GetUserAction(reader);
                    list.Add(userAction);
                }
            }

            return list;
        }

        private void AddPersonIdFiler(int personId)
        {
            _commandTextBuilder.Append($"\n  AND person_id = @personId");

            var personIdParam = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@personId", Value = personId };
            _command.Parameters.Add(personIdParam);
        }

        private void AddStartIndexFilter(ulong fromIdValue)
        {
            _commandTextBuilder.Append($"\n  AND id < @fromId");

            var fromIdParam = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@fromId", Value = fromIdValue };
            _command.Parameters.Add(fromIdParam);
        }

        private void AddEndDateFilter(DateTime endDateValue)
        {
            // Both date bounds are inclusive, so setting startDate and endDate gives a closed
            // range.
            _commandTextBuilder.Append($"\n  AND server_date_time <= @endDate");
            var endDateParam = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@endDate", Value = endDateValue };
            _command.Parameters.Add(endDateParam);
        }

        private void AddStartDateFilter(DateTime startDateValue)
        {
            _commandTextBuilder.Append($"\n  AND server_date_time >= @startDate");
            var startDateParam = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@startDate", Value = startDateValue };
            _command.Parameters.Add(startDateParam);
        }

        private void AddActionTypeFilter(EventKind[] eventKinds)
        {
            // Adds one parameter per kind. For example, two kinds produce "event_kind in
            // (@typeId0, @typeId1)", with the enum values bound as Int32.
            _commandTextBuilder.Append($"\n  AND event_kind in (");
            for (var i = 0; i < eventKinds.Length; i++)
            {
                _commandTextBuilder.Append($"@typeId{i}");
                if (i != eventKinds.Length - 1)
                {
                    _commandTextBuilder.Append(", ");
                }
                var typeIdParam = new SQLiteParameter { DbType = DbType.Int32, ParameterName = $"typeId{i}", Value = eventKinds[i] };
                _command.Parameters.Add(typeIdParam);
            }
            _commandTextBuilder.Append(")");
        }

        private void AddCountFilter(int count)
        {
            _commandTextBuilder.Append($"\n ORDER BY [id] DESC \n LIMIT @count");
            var countParam = new SQLiteParameter { DbType = DbType.Int32, ParameterName = $"@count", Value = count };
            _command.Parameters.Add(countParam);
        }

        private void AddObjectTypeIdFilter(int[] objectTypesIds)
        {
            // Follows the same pattern as the event-kind filter. For example, object types [3, 7]
            // produce "object_type in (@objectTypeId0, @objectTypeId1)".
            _commandTextBuilder.Append($"\n  AND object_type in (");
            for (var i = 0; i < objectTypesIds.Length; i++)
            {
                _commandTextBuilder.Append($"@objectTypeId{i}");
                if (i != objectTypesIds.Length - 1)
                {
                    _commandTextBuilder.Append(", ");
                }
                var typeIdParam = new SQLiteParameter { DbType = DbType.Int32, ParameterName = $"@objectTypeId{i}", Value = objectTypesIds[i] };
                _command.Parameters.Add(typeIdParam);
            }
            _commandTextBuilder.Append(")");
        }

        private DUserAction GetUserAction(SQLiteDataReader reader)
        {
            // plugin_additional is stored as bytes and decoded as UTF-16 (Encoding.Unicode). A
            // missing value gives null rather than throwing.
            var pluginAdditionalBytes = reader["plugin_additional"] as byte[];
            return new DUserAction
            {
                Id = Convert.ToUInt64(reader["id"]),
                PersonId = Convert.ToInt32(reader["person_id"]),
                Ip = reader["ip"].ToString(),
                ServerDateTime = (DateTime)reader["server_date_time"],
                ChangesetId = (Guid)reader["changeset_id"],
                EventKind = (EventKind)Convert.ToInt32(reader["event_kind"]),
                ObjectId = (Guid)reader["object_id"],
                ObjectTypeId = Convert.ToInt32(reader["object_type"]),
                ObjectTitle = reader["object_title"].ToString(),
                AdditionalInfo = reader["additional_info"] as byte[],
                ErrorString = reader["error_string"].ToString(),
                PluginAdditional = pluginAdditionalBytes != null ? Encoding.Unicode.GetString(pluginAdditionalBytes) : null,
            };
        }

        /// <summary>
        /// Disposes only the command; the connection belongs to the object that created this
        /// selector.
        /// </summary>
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
