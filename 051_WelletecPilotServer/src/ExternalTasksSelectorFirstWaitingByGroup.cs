/*
 * Finds one waiting task in a group, meaning not yet started and not canceled, using a pooled
 * query and the shared row mapping.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal class ExternalTasksSelectorFirstWaitingByGroup: IDisposable
    {
        private readonly IConnectionPool _connectionPool;

        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramGroupId;

        public ExternalTasksSelectorFirstWaitingByGroup(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // Waiting means date_started is NULL and is_canceled is 0; LIMIT 1 with no ORDER BY
            // leaves it to SQLite which waiting row comes back when there are several.
            _command = new SQLiteCommand("SELECT * FROM [external_tasks] WHERE group_id = @group_id AND date_started IS NULL AND is_canceled = 0 LIMIT 1");
            _paramGroupId = new SQLiteParameter { DbType = DbType.Guid };
            _paramGroupId.ParameterName = "@group_id";
            _command.Parameters.Add(_paramGroupId);
        }

        public async Task<DExternalTask> SelectFirstWaitingByGroupAsync(Guid groupId)
        {
            return await _connectionPool
                .ExecuteCommandAsync(_command, async () =>
                {
                    _paramGroupId.Value = groupId;
                    using (var reader = await _command.ExecuteReaderAsync())
                    {
                        // An empty result, including a group whose tasks are all started or
                        // canceled, returns null.
                        if (await reader.ReadAsync())
                            return ExternalTaskSelector.FillExternalTask(reader);
                        return null;
                    }
                });
        }

        public void Dispose()
        {
            _command?.Dispose();
        }
    }
}
