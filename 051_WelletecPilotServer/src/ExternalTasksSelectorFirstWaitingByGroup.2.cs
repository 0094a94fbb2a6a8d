/*
 * Finds one task in a group that has not started and is not canceled, and returns null when there
 * is none.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
	internal class ExternalTasksSelectorFirstWaitingByGroup : IDisposable
	{
		private readonly IConnectionPool _connectionPool;
		private readonly SQLiteCommand _command;
		private readonly SQLiteParameter _paramGroupId;

		public ExternalTasksSelectorFirstWaitingByGroup(IConnectionPool connectionPool)
		{
			_connectionPool = connectionPool;
			// A waiting task has date_started IS NULL and is_canceled = 0. The query has no ORDER
			// BY, so the query itself does not decide which waiting row LIMIT 1 returns.
			_command = new SQLiteCommand("SELECT * FROM [external_tasks] WHERE group_id = @group_id AND date_started IS NULL AND is_canceled = 0 LIMIT 1");
			_paramGroupId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@group_id" };
			_command.Parameters.Add(_paramGroupId);
		}

		public async Task<DExternalTask> SelectFirstWaitingByGroupAsync(Guid groupId)
		{
			return await _connectionPool.ExecuteCommandAsync(_command, async () =>
			{
				_paramGroupId.Value = groupId;
				using (var reader = await _command.ExecuteReaderAsync())
				{
					// Only the first row is read, and the using block closes the reader as the
					// callback returns.
					return await reader.ReadAsync() ? ExternalTaskSelector.FillExternalTask(reader) : null;
				}
			});
		}


		public void Dispose()
		{
			_command?.Dispose();
		}
	}
}
