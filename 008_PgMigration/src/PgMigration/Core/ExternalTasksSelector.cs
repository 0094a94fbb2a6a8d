/*
 * Copies external task records from SQLite to Postgres. ExternalTasksSelector reads every row of
 * the SQLite external_tasks table into DExternalTask objects through
 * ExternalTaskSelector.FillExternalTask. ExternalTaskCreator writes one record at a time into the
 * Postgres external_tasks table. The creator prepares a single insert command with fifteen named
 * parameters in its constructor and rewrites their values on each call, so each CreateAsync must
 * be awaited before the next starts.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server;

namespace PgMigration.Core
{
    /// <summary>
    /// Inserts external tasks into Postgres, reusing one command and its parameter objects across
    /// calls. Overlapping calls would write into the same parameter values.
    /// </summary>
    internal class ExternalTaskCreator : IDisposable
    {
		/// <summary>
		/// ON CONFLICT (id) DO NOTHING turns a repeated id into a no-op instead of an error, so
		/// rerunning the copy over rows already present inserts nothing for them.
		/// </summary>
		private const string COMMAND = @"
INSERT INTO external_tasks
(id, object_id, project_id, source_id, type, initiator_id,
date_created, date_started, date_finished, handler, task_data, progress,
 additional, is_canceled, group_id)
VALUES
(@id, @object_id, @project_id, @source_id, @type, @initiator_id,
 @date_created, @date_started, @date_finished, @handler, @task_data, @progress,
 @additional, @is_canceled, @group_id)
ON CONFLICT (id) DO NOTHING;";
        
		private const string PARAM_NAME_ID = "@id";
        private const string PARAM_NAME_OBJECT_ID = "@object_id";
        private const string PARAM_NAME_PROJECT_ID = "@project_id";
        private const string PARAM_NAME_SOURCE_ID = "@source_id";
        private const string PARAM_NAME_TYPE = "@type";
        private const string PARAM_NAME_INITIATOR_ID = "@initiator_id";
        private const string PARAM_NAME_DATE_CREATED = "@date_created";
        private const string PARAM_NAME_DATE_STARTED = "@date_started";
        private const string PARAM_NAME_DATE_FINISHED = "@date_finished";
        private const string PARAM_NAME_HANDLER = "@handler";
        private const string PARAM_NAME_TASK_DATA = "@task_data";
        private const string PARAM_NAME_PROGRESS = "@progress";
        private const string PARAM_NAME_ADDITIONAL = "@additional";
        private const string PARAM_NAME_IS_CANCELED = "@is_canceled";
        private const string PARAM_NAME_GROUP_ID = "@group_id";
        
		/// <summary>
		/// The parameter objects are kept as fields so CreateAsync can set values without looking
		/// them up by name; the constructor adds each one to the command.
		/// </summary>
		private readonly Npgsql.NpgsqlParameter _paramId;
        private readonly Npgsql.NpgsqlParameter _paramObjectId;
        private readonly Npgsql.NpgsqlParameter _paramProjectId;
        private readonly Npgsql.NpgsqlParameter _paramSourceId;
        private readonly Npgsql.NpgsqlParameter _paramType;
        private readonly Npgsql.NpgsqlParameter _paramInitiatorId;
        private readonly Npgsql.NpgsqlParameter _paramDateCreated;
        private readonly Npgsql.NpgsqlParameter _paramDateStarted;
        private readonly Npgsql.NpgsqlParameter _paramDateFinished;
        private readonly Npgsql.NpgsqlParameter _paramHandler;
        private readonly Npgsql.NpgsqlParameter _paramTaskData;
        private readonly Npgsql.NpgsqlParameter _paramProgress;
        private readonly Npgsql.NpgsqlParameter _paramAdditional;
        private readonly Npgsql.NpgsqlParameter _paramIsCanceled;
        private readonly Npgsql.NpgsqlParameter _paramGroupId;
		   
        private readonly Npgsql.NpgsqlCommand _command;

		/// <summary>
		/// The connection belongs to the caller. It must be open before CreateAsync runs, and
		/// disposing this creator does not close it.
		/// </summary>
		public ExternalTaskCreator(Npgsql.NpgsqlConnection connection)
        {
            _command = new Npgsql.NpgsqlCommand()
            {
				Connection = connection,
				CommandType = System.Data.CommandType.Text,
				CommandText = COMMAND
			};
			
			_paramId = new Npgsql.NpgsqlParameter(PARAM_NAME_ID, System.Data.DbType.Guid);
			_command.Parameters.Add(_paramId);
			
            _paramObjectId = new Npgsql.NpgsqlParameter(PARAM_NAME_OBJECT_ID, System.Data.DbType.Guid);
            _command.Parameters.Add(_paramObjectId);
            	
            _paramProjectId = new Npgsql.NpgsqlParameter(PARAM_NAME_PROJECT_ID, System.Data.DbType.Guid);
            _command.Parameters.Add(_paramProjectId);
     
            _paramSourceId = new Npgsql.NpgsqlParameter(PARAM_NAME_SOURCE_ID, System.Data.DbType.Guid);
            _command.Parameters.Add(_paramSourceId);
            	
            _paramType = new Npgsql.NpgsqlParameter(PARAM_NAME_TYPE, System.Data.DbType.String);   
            _command.Parameters.Add(_paramType); 
            	
            _paramInitiatorId = new Npgsql.NpgsqlParameter(PARAM_NAME_INITIATOR_ID, System.Data.DbType.Int32);
            _command.Parameters.Add(_paramInitiatorId);

            _paramDateCreated = new Npgsql.NpgsqlParameter(PARAM_NAME_DATE_CREATED, System.Data.DbType.DateTimeOffset);
            _command.Parameters.Add(_paramDateCreated);

            _paramDateStarted = new Npgsql.NpgsqlParameter(PARAM_NAME_DATE_STARTED, System.Data.DbType.DateTimeOffset);
            _command.Parameters.Add(_paramDateStarted);

            _paramDateFinished = new Npgsql.NpgsqlParameter(PARAM_NAME_DATE_FINISHED, System.Data.DbType.DateTimeOffset);
            _command.Parameters.Add(_paramDateFinished);

            _paramHandler = new Npgsql.NpgsqlParameter(PARAM_NAME_HANDLER, System.Data.DbType.String);
            _command.Parameters.Add(_paramHandler);

            _paramTaskData = new Npgsql.NpgsqlParameter(PARAM_NAME_TASK_DATA, System.Data.DbType.Binary);
            _command.Parameters.Add(_paramTaskData);

            _paramProgress = new Npgsql.NpgsqlParameter(PARAM_NAME_PROGRESS, System.Data.DbType.String);
            _command.Parameters.Add(_paramProgress);

            _paramAdditional = new Npgsql.NpgsqlParameter(PARAM_NAME_ADDITIONAL, System.Data.DbType.String);
            _command.Parameters.Add(_paramAdditional);

            _paramIsCanceled = new Npgsql.NpgsqlParameter(PARAM_NAME_IS_CANCELED, System.Data.DbType.Boolean);
            _command.Parameters.Add(_paramIsCanceled);

            _paramGroupId = new Npgsql.NpgsqlParameter(PARAM_NAME_GROUP_ID, System.Data.DbType.Guid);
            _command.Parameters.Add(_paramGroupId);
        }

        public async Task<bool> CreateAsync(Guid id, Guid? objectId, Guid? projectId, Guid? sourceId, string type, int initiatorId, DateTime dateCreated, DateTime? dateStarted, DateTime? dateFinished, string handler, byte[] taskData, string progress, string additional, bool isCanceled, Guid? groupId)
        {
            // Every parameter is reassigned on each call, so no value from an earlier record
            // carries into the next one.
            _paramId.Value = id;
            // Null nullable arguments, strings and byte arrays become DBNull.Value, which the
            // insert stores as SQL NULL. The cast to object lets ?? combine a Guid or DateTime
            // with DBNull.
            _paramObjectId.Value = objectId ?? (object) DBNull.Value;
            _paramProjectId.Value = projectId ?? (object) DBNull.Value;
            _paramSourceId.Value = sourceId ?? (object) DBNull.Value;
            // type, initiatorId, dateCreated and isCanceled are bound directly, with no DBNull
            // substitution.
            _paramType.Value = type;
            _paramInitiatorId.Value = initiatorId;
            _paramDateCreated.Value = dateCreated;
            _paramDateStarted.Value = dateStarted ?? (object) DBNull.Value;
            _paramDateFinished.Value = dateFinished ?? (object) DBNull.Value;
            _paramHandler.Value = handler ?? (object) DBNull.Value;
            _paramTaskData.Value = taskData ?? (object) DBNull.Value;
            _paramProgress.Value = progress ?? (object) DBNull.Value;
            _paramAdditional.Value = additional ?? (object) DBNull.Value;
            _paramIsCanceled.Value = isCanceled;
            _paramGroupId.Value = groupId ?? (object) DBNull.Value;
			
			var rows = await _command.ExecuteNonQueryAsync();
				
			// ExecuteNonQueryAsync reports the rows inserted: 1 for a new id, or 0 when ON
			// CONFLICT skipped an existing one. The result is therefore true only for a fresh
			// insert.
			return rows > 0;
        }
		
		public void Dispose()
        {
            _command?.Dispose();
        }
    }

    /// <summary>
    /// Loads all external tasks from the SQLite database at once; the returned list holds every row
    /// in memory.
    /// </summary>
    internal class ExternalTasksSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public ExternalTasksSelector(SQLiteConnection connection)
        {
            // The select lists the same fifteen columns, in the same order, as the Postgres
            // insert. The type column is quoted as an identifier.
            _command = new SQLiteCommand(connection)
            {
                CommandText =
                    "SELECT id, object_id, project_id, source_id, \"type\", initiator_id, date_created, date_started, " +
                    "date_finished, handler, task_data, progress, additional, is_canceled, group_id " +
                    "FROM [external_tasks]"
            };
        }

        public List<DExternalTask> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                var result = new List<DExternalTask>();
                while (reader.Read())
                {
                    // ExternalTaskSelector.FillExternalTask builds each DExternalTask from the
                    // reader's current row.
                    result.Add(ExternalTaskSelector.FillExternalTask(reader));
                }
                return result;
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
