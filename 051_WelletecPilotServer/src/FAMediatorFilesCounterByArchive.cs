/*
 * Counts famediator rows that belong to one fa id, running the query through the connection pool.
 */
using System;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class FAMediatorFilesCounterByArchive : DisposableCommandQuery
    {
        private const string COMMAND = @"SELECT COUNT(*) FROM [famediator] WHERE fa_id = ?";

        private readonly SQLiteParameter _paramToFaId;

        public FAMediatorFilesCounterByArchive(IConnectionPool connectionPool) : base(connectionPool, COMMAND)
        {
            _paramToFaId = new SQLiteParameter { DbType = System.Data.DbType.Guid };
            _command.Parameters.Add(_paramToFaId);
        }

        public async Task<long> CountAsync(Guid toFaId)
        {
            return await _connectionPool
                .ExecuteCommandAsync(_command,
                async () =>
                {
                    // Set inside the delegate so the value is bound when the pool executes the
                    // command; the same parameter is reused across calls.
                    _paramToFaId.Value = toFaId;
                    using (var reader = await _command.ExecuteReaderAsync())
                    {
                        // An fa id with no rows still yields one COUNT(*) row, with the value
                        // zero.
                        return await SQLiteCommandHelper.ToLongAsync(reader);
                    }
                });
        }
    }
}
