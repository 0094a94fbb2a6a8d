/*
 * Finds the oldest waiting task of a group: one that is neither started nor canceled, chosen by
 * earliest date_created. It returns null when the group has no such task and maps the row with
 * ExternalTaskSelector.FillExternalTask.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
	internal class ExternalTasksSelectorFirstWaitingByGroup : DisposableCommandBase
	{
		private readonly NpgsqlParameter _paramGroupId;
		/// <summary>
		/// LIMIT 1 after the ascending sort returns only the oldest match; when two tasks share a
		/// date_created, the database decides which one comes back.
		/// </summary>
		private const string COMMAND = "SELECT * FROM external_tasks "
										+ "WHERE group_id = @group_id AND date_started IS NULL AND is_canceled = false ORDER BY date_created ASC LIMIT 1";


		public ExternalTasksSelectorFirstWaitingByGroup(NpgsqlConnection connection)
			: base(connection, COMMAND)
		{
			_paramGroupId = new NpgsqlParameter("@group_id", DbType.Guid);
			_command.Parameters.Add(_paramGroupId);
		}

		public async Task<DExternalTask> SelectFirstWaitingByGroupAsync(Guid groupId)
		{
			_paramGroupId.Value = groupId;

			using (var reader = await _command.ExecuteReaderAsync())
			{
				if(await reader.ReadAsync())
				{
					return ExternalTaskSelector.FillExternalTask(reader);
				}
				return null;
			}
		}
	}
}
