/*
 * Reads journal entries from user_actions, newest first, with filters that each caller may omit.
 * Select builds an inner query of matching ids, adding one AND clause at a time and one parameter
 * on the shared command for each clause. It then wraps that query in an outer one that joins back
 * to user_actions for the full rows. The inner query applies ORDER BY and LIMIT, so the limit
 * picks the newest matching ids, and the outer ORDER BY restores that order after the join. Each
 * row is then mapped to a DUserAction.
 */
using Welletec.Pilot.DataClasses;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace Welletec.Pilot.PostgresConnector.Journal
{
    public class UserActionSelector : IDisposable
    {
        private readonly NpgsqlConnection _connection;
        /// <summary>
        /// {0} receives the id subquery. The final ORDER BY id DESC is needed because the join does
        /// not keep the subquery's order.
        /// </summary>
        private const string SELECT_SQL_PART = @"SELECT 
        id,
        person_id,
        ip,
        server_date_time,
        changeset_id,
        event_kind,
        object_id,
        object_type,
        object_title,
        additional_info,
        error_string,
        plugin_additional
        FROM (
            {0}
        ) AS subquery
        JOIN user_actions USING (id)
        ORDER BY id DESC;";
        /// <summary>
        /// WHERE 1=1 lets every filter begin with AND, whichever subset is present.
        /// </summary>
        private const string SELECT_SQL_SUBQUERY_PART = @"SELECT id
        FROM user_actions
        WHERE 1=1";
        private readonly NpgsqlCommand _command;
        /// <summary>
        /// Rebuilt from scratch on each Select call.
        /// </summary>
        private StringBuilder _commandTextBuilder;
        public UserActionSelector(NpgsqlConnection connection)
        {
            _connection = connection;
            _command = new NpgsqlCommand { Connection = connection };
        }
        public List<DUserAction> Select(int? personId,
            EventKind[] eventKinds,
            DateTime? startDate,
            DateTime? endDate,
            ulong? fromId,
            int count,
            int[] objectTypesIds)
        {
            _commandTextBuilder = new StringBuilder(SELECT_SQL_SUBQUERY_PART);

            if (personId != null)
            {
                AddPersonIdFiler(personId.Value);
            }

            if (eventKinds != null && eventKinds.Length > 0)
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

            // fromId works as a paging cursor: passing the smallest id of the previous page
            // returns the next older page.
            if (fromId != null && fromId > 0)
            {
                AddStartIndexFilter(fromId.Value);
            }

            if (objectTypesIds != null && objectTypesIds.Length > 0)
            {
                AddObjectTypeIdFilter(objectTypesIds);
            }

            // Appended last because ORDER BY and LIMIT must follow all WHERE conditions; the limit
            // applies even when no filter is set.
            AddCountFilter(count);

            // Only placeholders enter the SQL text; every value travels as a bound parameter.
            _command.CommandText = string.Format(SELECT_SQL_PART, _commandTextBuilder);
            
            var result = new List<DUserAction>();
            using (NpgsqlDataReader reader = _command.ExecuteReader(CommandBehavior.Default))
            {
                while (reader.Read())
                {
                    DUserAction userAction = GetUserAction(reader);
                    result.Add(userAction);
                }
            }

            return result;
        }
        private void AddPersonIdFiler(int personId)
        {
            _commandTextBuilder.Append("\n  AND person_id = @personId");
            var param = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@personId", Value = personId };
            _command.Parameters.Add(param);
        }

        private void AddStartIndexFilter(ulong fromIdValue)
        {
            _commandTextBuilder.Append("\n  AND id < @fromId");
            // The ulong cursor is cast to long so it binds as Int64.
            var param = new NpgsqlParameter { DbType = DbType.Int64, ParameterName = "@fromId", Value = (long)fromIdValue };
            _command.Parameters.Add(param);
        }

        private void AddEndDateFilter(DateTime endDateValue)
        {
            // Both date bounds are inclusive.
            _commandTextBuilder.Append("\n  AND server_date_time <= @endDate");
            var param = new NpgsqlParameter { DbType = DbType.DateTime, ParameterName = "@endDate", Value = endDateValue };
            _command.Parameters.Add(param);
        }

        private void AddStartDateFilter(DateTime startDateValue)
        {
            _commandTextBuilder.Append("\n  AND server_date_time >= @startDate");
            var param = new NpgsqlParameter { DbType = DbType.DateTime, ParameterName = "@startDate", Value = startDateValue };
            _command.Parameters.Add(param);
        }

        private void AddActionTypeFilter(EventKind[] eventKinds)
        {
            _commandTextBuilder.Append("\n  AND event_kind in (");
            for (int i = 0; i < eventKinds.Length; i++)
            {
                _commandTextBuilder.Append($"@typeId{i}");
                if (i != eventKinds.Length - 1)
                {
                    _commandTextBuilder.Append(", ");
                }

                var param = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = $"typeId{i}", Value = (int)eventKinds[i] };
                _command.Parameters.Add(param);
            }
            _commandTextBuilder.Append(")");
        }

        private void AddCountFilter(int count)
        {
            _commandTextBuilder.Append("\n ORDER BY id DESC \n LIMIT @count");
            var param = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@count", Value = count };
            _command.Parameters.Add(param);
        }

        private void AddObjectTypeIdFilter(int[] objectTypesIds)
        {
            _commandTextBuilder.Append("\n  AND object_type in (");
            for (int i = 0; i < objectTypesIds.Length; i++)
            {
                _commandTextBuilder.Append($"@objectTypeId{i}");
                if (i != objectTypesIds.Length - 1)
                {
                    _commandTextBuilder.Append(", ");
                }

                var param = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = $"@objectTypeId{i}", Value = objectTypesIds[i] };
                _command.Parameters.Add(param);
            }
            _commandTextBuilder.Append(")");
        }

        /// <summary>
        /// A NULL changeset_id or object_id becomes Guid.Empty, which mirrors how UserActionWriter
        /// stores Guid.Empty as NULL. NULL text columns become empty strings through
        /// DBNull.ToString, and NULL byte columns become null through the as cast.
        /// </summary>
        private DUserAction GetUserAction(NpgsqlDataReader reader)
        {
            var userAction = new DUserAction();

            var plugin_additional = reader["plugin_additional"] as byte[];

            object changesetId = reader["changeset_id"];
            object objectId = reader["object_id"];
            userAction.Id = Convert.ToUInt64(reader["id"]);
            userAction.PersonId = Convert.ToInt32(reader["person_id"]);
            userAction.Ip = reader["ip"].ToString();
            userAction.ServerDateTime = (DateTime)reader["server_date_time"];
            userAction.ChangesetId = (changesetId != DBNull.Value) ? (Guid)changesetId : Guid.Empty;
            userAction.EventKind = (EventKind)Convert.ToInt32(reader["event_kind"]);
            userAction.ObjectId = (objectId != DBNull.Value) ? (Guid)objectId : Guid.Empty;
            userAction.ObjectTypeId = Convert.ToInt32(reader["object_type"]);
            userAction.ObjectTitle = reader["object_title"].ToString();
            userAction.AdditionalInfo = reader["additional_info"] as byte[];
            userAction.ErrorString = reader["error_string"].ToString();
            // plugin_additional holds UTF-16 bytes, decoded with the same encoding
            // UserActionWriter uses to write it.
            userAction.PluginAdditional = plugin_additional != null ? Encoding.Unicode.GetString(plugin_additional) : null;

            return userAction;
        }

        /// <summary>
        /// Disposes only the command; the connection passed to the constructor stays open.
        /// </summary>
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
