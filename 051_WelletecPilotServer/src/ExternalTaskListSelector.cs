/*
 * Pages through external_tasks, newest first, with optional filters on type and initiator and a
 * required creation-date window. SelectAsync passes the shared command and a callback to the
 * connection pool. The callback writes all six named parameters, then maps each row to a
 * DExternalTask with ExternalTaskSelector.FillExternalTask. The result list is empty, not null,
 * when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal class ExternalTaskListSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramType;
        private readonly SQLiteParameter _paramDateCreatedStart;
        private readonly SQLiteParameter _paramDateCreatedEnd;
        private readonly SQLiteParameter _paramInitiatorId;
        private readonly SQLiteParameter _paramLimit;
        private readonly SQLiteParameter _paramOffset;

        public ExternalTaskListSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // Each optional filter is written as "@x is null or column = @x", so binding NULL
            // switches that filter off rather than matching NULL columns. BETWEEN is inclusive at
            // both ends of the date window, so tasks created exactly at the start or end are
            // included.
            _command = new SQLiteCommand("SELECT * FROM [external_tasks] " +
                                         "WHERE (@type is null or [type] = @type) and (date_created between @date_created_start and @date_created_end) and" +
                                         "(@initiator_id is null or initiator_id = @initiator_id) " +
                                         "ORDER BY date_created DESC LIMIT @limit OFFSET @offset");
            _paramType = new SQLiteParameter { DbType = DbType.String, ParameterName = "@type" };
            _command.Parameters.Add(_paramType);
            _paramDateCreatedStart = new SQLiteParameter {DbType = DbType.DateTime, ParameterName = "@date_created_start" };
            _command.Parameters.Add(_paramDateCreatedStart);
            _paramDateCreatedEnd = new SQLiteParameter { DbType = DbType.DateTime, ParameterName = "@date_created_end" };
            _command.Parameters.Add(_paramDateCreatedEnd);
            _paramInitiatorId = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@initiator_id" };
            _command.Parameters.Add(_paramInitiatorId);
            _paramLimit = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@limit" };
            _command.Parameters.Add(_paramLimit);
            _paramOffset = new SQLiteParameter { DbType = DbType.Int32, ParameterName = "@offset" };
            _command.Parameters.Add(_paramOffset);

        }

        public async Task<List<DExternalTask>> SelectAsync(string type, int? initiatorId, DateTime dateCreatedStart, DateTime dateCreatedEnd, int limit, int offset)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                // Both null and "" become NULL here, so an empty type string means any type, not a
                // type equal to "".
                _paramType.Value = !String.IsNullOrEmpty(type) ? type : DBNull.Value;
                // A missing initiator id likewise becomes NULL and removes the initiator filter.
                _paramInitiatorId.Value = initiatorId.HasValue ? initiatorId.Value : DBNull.Value;
                _paramDateCreatedStart.Value = dateCreatedStart;
                _paramDateCreatedEnd.Value = dateCreatedEnd;
                _paramLimit.Value = limit;
                // Paging example: limit 20 and offset 40 skip the 40 newest matching tasks and
                // return the 41st through the 60th, still ordered by date_created descending.
                _paramOffset.Value = offset;
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var result = new List<DExternalTask>();
                    while (await reader.ReadAsync())
                    {
                        result.Add(ExternalTaskSelector.FillExternalTask(reader));
                    }

                    return result;
                }
            });
        }

        public void Dispose()
        {
            _command?.Dispose();
        }
    }
}
