/*
 * Pushes the mutable fields of a DExternalTask into its external_tasks row and reports whether the
 * row actually changed. The constructor creates ten named parameters once and attaches them to the
 * inherited command. UpdateAsync then overwrites every one of them from the task, mapping absent
 * values to SQL NULL, runs the statement and turns the affected-row count into a bool.
 */
using Welletec.Pilot.DataClasses;
using Npgsql;
using System;
using System.Data;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    /// <summary>
    /// Writes the changing columns of one external task row from a DExternalTask, and changes the
    /// row only when at least one of them differs from what is stored. Type, group_id,
    /// initiator_id, date_created and is_canceled are never changed here.
    /// </summary>
    internal class ExternalTaskUpdater : DisposableCommandBase
    {
        /// <summary>
        /// Each parameter appears twice, once in SET and once in the guard, but is sent only once
        /// by name. IS DISTINCT FROM treats two NULLs as equal and a NULL against a value as
        /// different. So a stored NULL progress with a null task.Progress counts as unchanged,
        /// while a stored NULL against "50" counts as a change. A plain &lt;&gt; would yield NULL
        /// in that case and never match.
        /// </summary>
        private const string COMMAND = "UPDATE external_tasks SET" +
                                         "   object_id = @object_id," +
                                         "   project_id = @project_id," +
                                         "   source_id = @source_id," +
                                         "   date_started = @date_started," +
                                         "   date_finished = @date_finished," +
                                         "   progress = @progress," +
                                         "   additional = @additional," +
                                         "   task_data = @task_data," +
                                         "   handler = @handler" +
                                         " WHERE id = @id" +
                                         "   AND (object_id    IS DISTINCT FROM @object_id" +
                                         "     OR project_id   IS DISTINCT FROM @project_id" +
                                         "     OR source_id    IS DISTINCT FROM @source_id" +
                                         "     OR date_started IS DISTINCT FROM @date_started" +
                                         "     OR date_finished IS DISTINCT FROM @date_finished" +
                                         "     OR progress     IS DISTINCT FROM @progress" +
                                         "     OR additional   IS DISTINCT FROM @additional" +
                                         "     OR task_data    IS DISTINCT FROM @task_data" +
                                         "     OR handler      IS DISTINCT FROM @handler);";
        /// <summary>
        /// The parameter fields live as long as the instance, so each call only swaps their values
        /// and never rebuilds the parameter collection.
        /// </summary>
        private readonly NpgsqlParameter _paramId;
        private readonly NpgsqlParameter _paramSourceId;
        private readonly NpgsqlParameter _paramObjectId;
        private readonly NpgsqlParameter _paramProjectId;
        private readonly NpgsqlParameter _paramDateStarted;
        private readonly NpgsqlParameter _paramDateFinished;
        private readonly NpgsqlParameter _paramHandler;
        private readonly NpgsqlParameter _paramAdditional;
        private readonly NpgsqlParameter _paramProgress;
        private readonly NpgsqlParameter _paramTaskData;

        public ExternalTaskUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            // Npgsql matches these parameters by name, so the order they are added in does not
            // have to follow the SQL text.
            _paramId = new NpgsqlParameter("@id", DbType.Guid);
            _command.Parameters.Add(_paramId);
            _paramSourceId = new NpgsqlParameter("@source_id", DbType.Guid);
            _command.Parameters.Add(_paramSourceId);
            _paramObjectId = new NpgsqlParameter("@object_id", DbType.Guid);
            _command.Parameters.Add(_paramObjectId);
            _paramProjectId = new NpgsqlParameter("@project_id", DbType.Guid);
            _command.Parameters.Add(_paramProjectId);
            _paramDateStarted = new NpgsqlParameter("@date_started", DbType.DateTime);
            _command.Parameters.Add(_paramDateStarted);
            _paramDateFinished = new NpgsqlParameter("@date_finished", DbType.DateTime);
            _command.Parameters.Add(_paramDateFinished);
            _paramHandler = new NpgsqlParameter("@handler", DbType.String);
            _command.Parameters.Add(_paramHandler);
            _paramAdditional = new NpgsqlParameter("@additional", DbType.String);
            _command.Parameters.Add(_paramAdditional);
            _paramProgress = new NpgsqlParameter("@progress", DbType.String);
            _command.Parameters.Add(_paramProgress);
            _paramTaskData = new NpgsqlParameter("@task_data", DbType.Binary);
            _command.Parameters.Add(_paramTaskData);
        }

        public async Task<bool> UpdateAsync(DExternalTask task)
        {
            // Id has no null branch, because it always names the target row; an id with no row
            // makes the call return false.
            _paramId.Value = task.Id;

            // Every optional value is set on every call, with DBNull.Value for SQL NULL, because
            // the parameters persist between calls. Skipping an else branch would resend the
            // previous task's value. ADO.NET parameters need DBNull.Value, not a C# null, to mean
            // NULL.
            if (task.SourceId.HasValue)
                _paramSourceId.Value = task.SourceId;
            else
                _paramSourceId.Value = DBNull.Value;

            if (task.ProjectId.HasValue)
                _paramProjectId.Value = task.ProjectId;
            else
                _paramProjectId.Value = DBNull.Value;

            if (task.ObjectId.HasValue)
                _paramObjectId.Value = task.ObjectId;
            else
                _paramObjectId.Value = DBNull.Value;

            if (task.DateStarted.HasValue)
                _paramDateStarted.Value = task.DateStarted;
            else
                _paramDateStarted.Value = DBNull.Value;

            if (task.DateFinished.HasValue)
                _paramDateFinished.Value = task.DateFinished;
            else
                _paramDateFinished.Value = DBNull.Value;

            // Reference-type fields are tested against null the same way. An empty string is not
            // null, so it is written as an empty string rather than as NULL.
            if (task.Handler != null)
                _paramHandler.Value = task.Handler;
            else
                _paramHandler.Value = DBNull.Value;

            if (task.Additional != null)
                _paramAdditional.Value = task.Additional;
            else
                _paramAdditional.Value = DBNull.Value;

            if (task.Progress != null)
                _paramProgress.Value = task.Progress;
            else
                _paramProgress.Value = DBNull.Value;

            if (task.TaskData != null)
                _paramTaskData.Value = task.TaskData;
            else
                _paramTaskData.Value = DBNull.Value;

            // Zero affected rows means either that no row has this id or that every column already
            // matched, and the result cannot tell these apart. For example, if one call changes
            // the row, an identical second call returns false.
            return (await _command.ExecuteNonQueryAsync()) > 0;
        }
    }
}
