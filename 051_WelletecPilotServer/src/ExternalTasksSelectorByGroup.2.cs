/*
 * Returns the external tasks of one group whose state overlaps a given set of state flags. The SQL
 * filters only by group_id. The state test runs in memory on the mapped DExternalTask objects, and
 * each row is mapped with ExternalTaskSelector.FillExternalTask.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
	internal class ExternalTasksSelectorByGroup : IDisposable
	{
		private readonly IConnectionPool _connectionPool;
		private readonly SQLiteCommand _command;
		private readonly SQLiteParameter _paramGroupId;

		public ExternalTasksSelectorByGroup(IConnectionPool connectionPool)
		{
			_connectionPool = connectionPool;
			_command = new SQLiteCommand("SELECT * FROM [external_tasks] WHERE group_id = @group_id");
			_paramGroupId = new SQLiteParameter { DbType = DbType.Guid, ParameterName = "@group_id" };
			_command.Parameters.Add(_paramGroupId);
		}

		public async Task<List<DExternalTask>> SelectByGroupAndStateAsync(Guid groupId, ExternalTaskState state)
		{
			return await _connectionPool.ExecuteCommandAsync(_command, async () =>
			{
				_paramGroupId.Value = groupId;
				using (var reader = await _command.ExecuteReaderAsync())
				{
					var result = new List<DExternalTask>();
					while (await reader.ReadAsync())
						result.Add(ExternalTaskSelector.FillExternalTask(reader));
					// A task is kept when its State shares any flag with state. Passing two flags
					// returns tasks in either state, and passing zero returns an empty list.
					return result.Where(x => (x.State & state) != 0).ToList();
				}
			});
		}

		public void Dispose()
		{
			_command?.Dispose();
		}
	}
}
