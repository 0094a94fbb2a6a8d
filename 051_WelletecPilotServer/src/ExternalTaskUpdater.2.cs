/*
 * Writes changes to an external task row, or marks a task as canceled, each through one command
 * bound to a connection the caller gives. ExternalTaskUpdater copies every writable field of a
 * DExternalTask into its parameters and reports whether SQLite changed a row. ExternalTaskCanceler
 * only sets the cancel flag. Parameters are created once and overwritten on each call, so one
 * instance serves many tasks in sequence.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
	internal class ExternalTaskUpdater : IDisposable
	{
		private readonly SQLiteCommand _command;

		private readonly SQLiteParameter _paramId;
		private readonly SQLiteParameter _paramSourceId;
		private readonly SQLiteParameter _paramObjectId;
		private readonly SQLiteParameter _paramProjectId;
		private readonly SQLiteParameter _paramDateStarted;
		private readonly SQLiteParameter _paramDateFinished;
		private readonly SQLiteParameter _paramHandler;
		private readonly SQLiteParameter _paramAdditional;
		private readonly SQLiteParameter _paramProgress;
		private readonly SQLiteParameter _paramTaskData;

		public ExternalTaskUpdater(SQLiteConnection connection)
		{
			// The WHERE clause changes the row only when at least one column differs from its new
			// value. IS NOT compares NULL as an ordinary value, so NULL against NULL counts as
			// equal and NULL against a value counts as different. With plain <>, any NULL would
			// make the test unknown and the row would be skipped. The columns type, group_id,
			// initiator_id, date_created and is_canceled are never written here.
			const string commandText = @"UPDATE [external_tasks] SET object_id = @object_id, project_id = @project_id, source_id = @source_id,
			date_started = @date_started, date_finished = @date_finished, [handler] = @handler,
			progress = @progress, additional = @additional, task_data = @task_data WHERE id = @id 
			  AND (object_id IS NOT @object_id
			    OR project_id IS NOT @project_id
			    OR source_id IS NOT @source_id
			    OR date_started IS NOT @date_started
			    OR date_finished IS NOT @date_finished
			    OR [handler] IS NOT @handler
			    OR progress IS NOT @progress
			    OR additional IS NOT @additional
			    OR task_data IS NOT @task_data);";
			_command = new SQLiteCommand(commandText, connection);
			_paramId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@id" };
			_command.Parameters.Add(_paramId);
			_paramObjectId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@object_id" };
			_command.Parameters.Add(_paramObjectId);
			_paramProjectId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@project_id" };
			_command.Parameters.Add(_paramProjectId);
			_paramSourceId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@source_id" };
			_command.Parameters.Add(_paramSourceId);
			_paramDateStarted = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@date_started" };
			_command.Parameters.Add(_paramDateStarted);
			_paramDateFinished = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@date_finished" };
			_command.Parameters.Add(_paramDateFinished);
			_paramHandler = new SQLiteParameter { DbType = DbType.String, ParameterName = "@handler" };
			_command.Parameters.Add(_paramHandler);
			_paramAdditional = new SQLiteParameter { DbType = DbType.String, ParameterName = "@additional" };
			_command.Parameters.Add(_paramAdditional);
			_paramProgress = new SQLiteParameter { DbType = DbType.String, ParameterName = "@progress" };
			_command.Parameters.Add(_paramProgress);
			_paramTaskData = new SQLiteParameter { DbType = DbType.Binary, ParameterName = "@task_data" };
			_command.Parameters.Add(_paramTaskData);
		}

		public async Task<bool> UpdateAsync(DExternalTask task)
		{
			_paramId.Value = task.Id;
			_paramObjectId.Value = task.ObjectId;
			_paramProjectId.Value = task.ProjectId;
			_paramSourceId.Value = task.SourceId;
			_paramDateStarted.Value = task.DateStarted;
			_paramDateFinished.Value = task.DateFinished;
			_paramHandler.Value = task.Handler;
			_paramAdditional.Value = task.Additional;
			_paramProgress.Value = task.Progress;
			_paramTaskData.Value = task.TaskData;
			// The result is true only when a row changed. It is false when the stored values
			// already equal the new ones or when the id is absent, because zero rows are affected.
			return await _command.ExecuteNonQueryAsync() > 0;
		}

		public void Dispose()
		{
			_command?.Dispose();
		}
	}

	internal class ExternalTaskCanceler : IDisposable
	{
		private readonly SQLiteCommand _command;
		private readonly SQLiteParameter _paramId;

		public ExternalTaskCanceler(SQLiteConnection connection)
		{
			// The flag is set whatever its current value. Nothing is returned, so a missing id
			// passes without notice.
			const string commandText = @"UPDATE [external_tasks] SET is_canceled = true WHERE id = @id;";
			_command = new SQLiteCommand(commandText, connection);
			_paramId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@id" };
			_command.Parameters.Add(_paramId);
		}

		public async Task ExecuteAsync(Guid id)
		{
			_paramId.Value = id;
			await _command.ExecuteNonQueryAsync();
		}

		public void Dispose()
		{
			_command.Dispose();
		}
	}
}
