/*
 * Loads one external task by id and turns a reader row into a DExternalTask. The command is built
 * once with no connection and then reused. SelectAsync hands it to the pool's ExecuteCommandAsync
 * with a callback that sets the id parameter, reads only the first row and maps it with
 * FillExternalTask. The group selectors call FillExternalTask as well.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
	public class ExternalTaskSelector : IDisposable
	{
		private readonly IConnectionPool _connectionPool;
		private readonly SQLiteCommand _command;
		private readonly SQLiteParameter _paramId;

		public ExternalTaskSelector(IConnectionPool connectionPool)
		{
			_connectionPool = connectionPool;
			_command = new SQLiteCommand("SELECT * FROM [external_tasks] WHERE id = @id");
			_paramId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@id" };
			_command.Parameters.Add(_paramId);
		}

		public async Task<DExternalTask> SelectAsync(Guid id)
		{
			return await _connectionPool.ExecuteCommandAsync(_command, async () =>
			{
				_paramId.Value = id;
				using (var reader = await _command.ExecuteReaderAsync())
				{
					// When no row matches, the result is null rather than an exception.
					if (!await reader.ReadAsync())
						return null;
					return FillExternalTask(reader);
				}
			});
		}

		public static DExternalTask FillExternalTask(System.Data.Common.DbDataReader reader)
		{
			// The direct casts need id, initiator_id, date_created and is_canceled to be non-null,
			// because a NULL arrives as DBNull and the cast throws InvalidCastException. The
			// as-casts turn a NULL into null, so a NULL date_started gives a null DateStarted.
			return new DExternalTask
			{
				Id = (Guid)reader["id"],
				Type = reader["type"] as string,
				SourceId = reader["source_id"] as Guid?,
				ProjectId = reader["project_id"] as Guid?,
				ObjectId = reader["object_id"] as Guid?,
				GroupId = reader["group_id"] as Guid?,
				InitiatorId = (int)reader["initiator_id"],
				DateCreated = (DateTime)reader["date_created"],
				DateStarted = reader["date_started"] as DateTime?,
				DateFinished = reader["date_finished"] as DateTime?,
				Handler = reader["handler"] as string,
				TaskData = reader["task_data"] as byte[],
				Additional = reader["additional"] as string,
				Progress = reader["progress"] as string,
				IsCanceled = (bool)reader["is_canceled"]
			};
		}

		public void Dispose()
		{
			_command?.Dispose();
		}
	}
}
