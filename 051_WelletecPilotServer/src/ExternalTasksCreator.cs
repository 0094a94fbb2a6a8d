/*
 * Writes an external task as an upsert made of two SQL statements, run by one ExecuteNonQueryAsync
 * on the connection given to the constructor. INSERT OR IGNORE adds the row when no existing row
 * conflicts with it. The UPDATE that follows overwrites the stored fields of a row with the same
 * id whose date_created differs from the one passed. Both statements share all nine named
 * parameters, which are rebound on every CreateAsync call.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class ExternalTasksCreator : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramSourceId;
        private readonly SQLiteParameter _paramObjectId;
        private readonly SQLiteParameter _paramProjectId;
        private readonly SQLiteParameter _paramType;
        private readonly SQLiteParameter _paramInitiatorId;
        private readonly SQLiteParameter _paramDateCreated;
        private readonly SQLiteParameter _paramTaskData;
        private readonly SQLiteParameter _paramGroupId;

        public ExternalTasksCreator(SQLiteConnection connection)
        {
            // Worked case: a fresh id is inserted, and for that new row the UPDATE's "date_created
            // != @date_created" test fails, so the row stays as inserted. An id already stored
            // with an earlier date_created gets its type, source, object, project, group,
            // initiator and task data replaced. Its date_created keeps the old value because the
            // SET list leaves that column out. The same id with the same date_created changes
            // nothing.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "INSERT OR IGNORE INTO [external_tasks] " + // add new external task if it doesn't exist yet
                              "(id, [type], source_id, object_id, project_id, group_id, date_created, task_data, initiator_id) " +
                              "VALUES(@id, @type,@source_id,@object_id, @project_id, @group_id, @date_created, @task_data, @initiator_id);" +
                              "UPDATE [external_tasks]" + // update external task if it differs
                              "SET [type] = @type, source_id = @source_id, object_id = @object_id, project_id = @project_id, group_id = @group_id, initiator_id = @initiator_id, task_data = @task_data " +
                              "WHERE id = @id AND date_created != @date_created;"
            };
            
            _paramId = new SQLiteParameter(DbType.Guid) { ParameterName = "@id" };
            _command.Parameters.Add(_paramId);
            _paramType = new SQLiteParameter(DbType.String) { ParameterName = "@type"};
            _command.Parameters.Add(_paramType);
            _paramSourceId = new SQLiteParameter(DbType.Guid) { ParameterName = "@source_id" };
            _command.Parameters.Add(_paramSourceId);
            _paramObjectId = new SQLiteParameter(DbType.Guid) { ParameterName = "@object_id" };
            _command.Parameters.Add(_paramObjectId);
            _paramProjectId = new SQLiteParameter(DbType.Guid) { ParameterName = "@project_id" };
            _command.Parameters.Add(_paramProjectId);
            _paramInitiatorId = new SQLiteParameter(DbType.Int32) { ParameterName = "@initiator_id" };
            _command.Parameters.Add(_paramInitiatorId);
            _paramDateCreated = new SQLiteParameter(DbType.DateTime) { ParameterName = "@date_created" };
            _command.Parameters.Add(_paramDateCreated);
            _paramTaskData = new SQLiteParameter(DbType.Binary) { ParameterName = "@task_data" };
            _command.Parameters.Add(_paramTaskData);
            _paramGroupId = new SQLiteParameter(DbType.Guid) { ParameterName = "@group_id" };
            _command.Parameters.Add(_paramGroupId);

        }

        /// <summary>
        /// The source, object, project and group ids are nullable, and a Guid? without a value
        /// reaches its parameter as a null reference.
        /// </summary>
        public async Task CreateAsync(Guid id, string type, Guid? sourceId, Guid? objectId, Guid? projectId, Guid? groupId, int initiatorId, DateTime dateCreated, byte[] taskData)
        {
            _paramId.Value = id;
            _paramType.Value = type;
            _paramSourceId.Value = sourceId;
            _paramObjectId.Value = objectId;
            _paramProjectId.Value = projectId;
            _paramGroupId.Value = groupId;
            _paramInitiatorId.Value = initiatorId;
            _paramDateCreated.Value = dateCreated;
            _paramTaskData.Value = taskData;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command?.Dispose();
        }
    }

}
