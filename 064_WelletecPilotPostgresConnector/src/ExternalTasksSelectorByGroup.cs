/*
 * Lists the external tasks of one group, filtered in memory by state. The query returns every task
 * in the group, and each row is mapped by ExternalTaskSelector.FillExternalTask. The state filter
 * then runs on the mapped objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
	internal class ExternalTasksSelectorByGroup : DisposableCommandBase
	{
		private readonly NpgsqlParameter _paramGroupId;
		private const string COMMAND = "SELECT * FROM external_tasks "
										+ "WHERE group_id = @group_id";


		public ExternalTasksSelectorByGroup(NpgsqlConnection connection)
			: base(connection, COMMAND)
		{
			_paramGroupId = new NpgsqlParameter("@group_id", DbType.Guid);
			_command.Parameters.Add(_paramGroupId);
		}

		public async System.Threading.Tasks.Task<List<DExternalTask>> SelectByGroupAndStateAsync(Guid groupId, ExternalTaskState state)
		{
			_paramGroupId.Value = groupId;

			using (var reader = await _command.ExecuteReaderAsync())
			{
				// All rows of the group are loaded before filtering, so the work grows with the
				// size of the group, not with the number of matches.
				var result = new List<DExternalTask>();
				while (await reader.ReadAsync())
				{
					result.Add(ExternalTaskSelector.FillExternalTask(reader));
				}
				// treat the state as flags and keep external tasks matching any of them
				return result.Where(x => ((x.State & state) != 0)).ToList();
			}
		}
	}
}
