/*
 * Upserts one row of external_tasks with a single reusable command. The constructor creates one
 * parameter per column and attaches each to the base command once. CreateAsync fills in their
 * values and runs the statement. One instance can be called again and again, but only one call at
 * a time, because every call overwrites the shared parameter values.
 */
using Npgsql;
using System;
using System.Data;

namespace Welletec.Pilot.PostgresConnector
{
    internal class ExternalTaskCreator : DisposableCommandBase
    {
        private readonly NpgsqlParameter _paramId;
        private readonly NpgsqlParameter _paramType;
        private readonly NpgsqlParameter _paramSourceId;
        private readonly NpgsqlParameter _paramObjectId;
        private readonly NpgsqlParameter _paramProjectId;
        private readonly NpgsqlParameter _paramGroupId;
        private readonly NpgsqlParameter _paramInitiatorId;
        private readonly NpgsqlParameter _paramDateCreated;
        private readonly NpgsqlParameter _paramTaskData;

        /// <summary>
        /// The CTE inserts the row when the id is new, and ON CONFLICT DO NOTHING RETURNING id puts
        /// a row in inserted only when that insert happened. The UPDATE runs only when inserted is
        /// empty, that is, when the id already existed. Example: a new id is inserted and the
        /// UPDATE matches nothing. A repeated id skips the insert and overwrites every listed
        /// column, while date_created keeps its first value.
        /// </summary>
        private const string COMMAND = @"WITH inserted AS (INSERT INTO external_tasks (id, type, source_id, object_id, group_id, project_id, initiator_id, date_created, task_data)  " +
			@"VALUES (@id, @type, @source_id, @object_id, @group_id, @project_id, @initiator_id, @date_created, @task_data) " +
			@"ON CONFLICT (id) DO NOTHING RETURNING id) " + 
			@"UPDATE external_tasks SET type = @type, source_id = @source_id, object_id = @object_id, group_id = @group_id, project_id = @project_id, initiator_id = @initiator_id, task_data = @task_data WHERE id = @id AND NOT EXISTS (SELECT 1 FROM inserted);";

		public ExternalTaskCreator(NpgsqlConnection connection)
			: base(connection, COMMAND)
		{
			_paramId = new NpgsqlParameter("@id", DbType.Guid);
			_command.Parameters.Add(_paramId);

			_paramType = new NpgsqlParameter("@type", DbType.String);
			_command.Parameters.Add(_paramType);

			_paramSourceId = new NpgsqlParameter("@source_id", DbType.Guid);
			_command.Parameters.Add(_paramSourceId);

			_paramObjectId = new NpgsqlParameter("@object_id", DbType.Guid);
			_command.Parameters.Add(_paramObjectId);

			_paramGroupId = new NpgsqlParameter("@group_id", DbType.Guid);
			_command.Parameters.Add(_paramGroupId);

			_paramProjectId = new NpgsqlParameter("@project_id", DbType.Guid);
			_command.Parameters.Add(_paramProjectId);

			_paramInitiatorId = new NpgsqlParameter("@initiator_id", DbType.Int32);
			_command.Parameters.Add(_paramInitiatorId);

			_paramDateCreated = new NpgsqlParameter("@date_created", DbType.DateTime);
			_command.Parameters.Add(_paramDateCreated);

			_paramTaskData = new NpgsqlParameter("@task_data", DbType.Binary);
			_command.Parameters.Add(_paramTaskData);
		}

		public async System.Threading.Tasks.Task CreateAsync(Guid id, string type, Guid? sourceId, Guid? objectId, Guid? projectId, Guid? groupId, int initiatorId, DateTime dateCreated, byte[] taskData)
		{
			_paramId.Value = id;
			_paramType.Value = type;
			// The cast to object lets ?? combine a Guid with DBNull, so a null id is sent as SQL
			// NULL.
			_paramSourceId.Value = sourceId ?? (object)DBNull.Value;
			_paramObjectId.Value = objectId ?? (object)DBNull.Value;
			_paramProjectId.Value = projectId ?? (object)DBNull.Value;
			_paramGroupId.Value = groupId ?? (object)DBNull.Value;
			_paramInitiatorId.Value = initiatorId;
			_paramDateCreated.Value = dateCreated;
			// A null array becomes DBNull, so task_data is written as NULL.
			if (taskData != null)
			{
                _paramTaskData.Value = taskData;
            }
			else
			{
                _paramTaskData.Value = DBNull.Value;
            }
			await _command.ExecuteNonQueryAsync();
		}
	}
}
