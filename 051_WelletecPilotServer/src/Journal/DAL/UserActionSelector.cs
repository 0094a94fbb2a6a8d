/*
 * Builds and runs a filtered, paged query over the user_actions table and maps each row to a
 * DUserAction. Select resets the reused command and appends one AND clause with bound parameters
 * for each supplied filter to an inner id query. It then adds ordering and the row limit, and
 * wraps that inner query in an outer select that joins back to user_actions for the full columns.
 * Rows come back newest first by id.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Text;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Journal.DAL
{
    internal class UserActionSelector : IDisposable
    {
        /// <summary>
        /// Format template in which {0} receives the inner id query. The outer query joins on id to
        /// fetch full rows and sorts again by id descending, because ordering inside a subquery
        /// does not fix the order of the outer result.
        /// </summary>
        private const string SELECT_SQL_PART =
            @"SELECT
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
        /// The always-true condition lets every filter method begin its clause with AND, whichever
        /// filters are present.
        /// </summary>
        private const string SELECT_SQL_SUBQUERY_PART =
        @"select [id]
	    from [user_actions]
	    where 1=1";

        /// <summary>
        /// One command is kept for the instance's lifetime and reused by each Select call.
        /// </summary>
        private readonly SQLiteCommand _command;
        private StringBuilder _commandTextBuilder;

        public UserActionSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection);
        }

        public List<DUserAction> Select(int? personId, EventKind[] eventKinds, DateTime? startDate, DateTime? endDate, ulong? fromId, int count, int[] objectTypesIds)
        {
            // Each call starts with fresh text and an emptied parameter list; otherwise parameters
            // from the previous query would stay bound.
            _commandTextBuilder = new StringBuilder(SELECT_SQL_SUBQUERY_PART);
            _command.Parameters.Clear();
            if (personId.HasValue)
                AddPersonIdFiler(personId.Value);

            if (eventKinds != null && eventKinds.Length > 0)
                AddActionTypeFilter(eventKinds);

            if (startDate.HasValue)
                AddStartDateFilter(startDate.Value);

            if (endDate.HasValue)
                AddEndDateFilter(endDate.Value);

            // A fromId of 0 is treated like null and means start from the newest row.
            if (fromId != null && fromId.Value != 0)
                AddStartIndexFilter(fromId.Value);

            if (objectTypesIds != null && objectTypesIds.Length > 0)
                AddObjectTypeIdFilter(objectTypesIds);

            // Always added, so every query has an explicit limit; a count of 0 returns no rows.
            AddCountFilter(count);

            _command.CommandText = string.Format(SELECT_SQL_PART, _commandTextBuilder.ToString());

            List<DUserAction> userActions = new List<DUserAction>();
            using (SQLiteDataReader reader = _command.ExecuteReader())
            {
                while (reader.Read())
                {
                    DUserAction action = GetUserAction(reader);
                    userActions.Add(action);
                }
            }

            return userActions;
        }

        private void AddPersonIdFiler(int personId)
        {
            _commandTextBuilder.Append("\n  AND person_id = @personId");
            var parameter = new SQLiteParameter
            {
                DbType = System.Data.DbType.Int32,
                ParameterName = "@personId",
                Value = personId
            };
            _command.Parameters.Add(parameter);
        }

        private void AddStartIndexFilter(ulong fromIdValue)
        {
            // Paging works by keeping only ids below fromId. If the previous page ended at id 500,
            // passing 500 returns 499 and older.
            _commandTextBuilder.Append("\n  AND id < @fromId");
            var parameter = new SQLiteParameter
            {
                DbType = System.Data.DbType.Int32,
                ParameterName = "@fromId",
                Value = fromIdValue
            };
            _command.Parameters.Add(parameter);
        }

        private void AddEndDateFilter(DateTime endDateValue)
        {
            // Together with the start-date filter this gives an inclusive range, so rows at
            // exactly either bound match.
            _commandTextBuilder.Append("\n  AND server_date_time <= @endDate");
            var parameter = new SQLiteParameter
            {
                DbType = System.Data.DbType.DateTime,
                ParameterName = "@endDate",
                Value = endDateValue
            };
            _command.Parameters.Add(parameter);
        }

        private void AddStartDateFilter(DateTime startDateValue)
        {
            _commandTextBuilder.Append("\n  AND server_date_time >= @startDate");
            var parameter = new SQLiteParameter
            {
                DbType = System.Data.DbType.DateTime,
                ParameterName = "@startDate",
                Value = startDateValue
            };
            _command.Parameters.Add(parameter);
        }

        private void AddActionTypeFilter(EventKind[] eventKinds)
        {
            // One parameter per kind. For three kinds the text becomes event_kind in (@typeId0,
            // @typeId1, @typeId2), with each parameter bound to the enum value as Int32.
            _commandTextBuilder.Append("\n  AND event_kind in (");
            for (int i = 0; i < eventKinds.Length; i++)
            {
                _commandTextBuilder.Append($"@typeId{i}");
                if (i != eventKinds.Length - 1)
                {
                    _commandTextBuilder.Append(", ");
                }

                var parameter = new SQLiteParameter
                {
                    DbType = System.Data.DbType.Int32,
                    ParameterName = $"typeId{i}",
                    Value = eventKinds[i]
                };
                _command.Parameters.Add(parameter);
            }

            _commandTextBuilder.Append(")");
        }

        private void AddCountFilter(int count)
        {
            // ORDER BY before LIMIT makes the limit keep the highest ids, which are the newest
            // entries, inside the subquery.
            _commandTextBuilder.Append("\n ORDER BY [id] DESC \n LIMIT @count");
            var parameter = new SQLiteParameter
            {
                DbType = System.Data.DbType.Int32,
                ParameterName = "@count",
                Value = count
            };
            _command.Parameters.Add(parameter);
        }

        private void AddObjectTypeIdFilter(int[] objectTypesIds)
        {
            // Same pattern as the event-kind filter, with @objectTypeId0 onward bound to the
            // integer ids.
            _commandTextBuilder.Append("\n  AND object_type in (");
            for (int i = 0; i < objectTypesIds.Length; i++)
            {
                _commandTextBuilder.Append($"@objectTypeId{i}");
                if (i != objectTypesIds.Length - 1)
                    _commandTextBuilder.Append(", ");

                var parameter = new SQLiteParameter
                {
                    DbType = System.Data.DbType.Int32,
                    ParameterName = $"@objectTypeId{i}",
                    Value = objectTypesIds[i]
                };
                _command.Parameters.Add(parameter);
            }

            _commandTextBuilder.Append(")");
        }

        private DUserAction GetUserAction(SQLiteDataReader reader)
        {
            // plugin_additional is read as bytes and decoded as UTF-16 (Encoding.Unicode); a NULL
            // or non-byte value yields null.
            var pluginAdditional = reader["plugin_additional"] as byte[];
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
                PluginAdditional = pluginAdditional == null ? null : Encoding.Unicode.GetString(pluginAdditional)
            };
        }

        public void Dispose()
        {
            // Only the command is owned here; the connection belongs to the caller that supplied
            // it.
            _command.Dispose();
        }
    }
}
