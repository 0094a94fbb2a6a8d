/*
 * Counts famediator rows, either for one fa_id or for the whole table. Each count runs through a
 * pooled command, and SQLiteCommandHelper.ToLongAsync reads its single result row.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class FAMediatorFilesCounterByArchive : DisposableCommandQuery
    {
        /// <summary>
        /// COUNT(*) always returns exactly one row, so a fa_id with no files yields zero rather
        /// than no row.
        /// </summary>
        const string COMMAND = "SELECT COUNT(*) FROM [famediator] WHERE fa_id = ?";
        private readonly SQLiteParameter _paramToFaId;

        public FAMediatorFilesCounterByArchive(IConnectionPool connectionPool) : base(connectionPool, COMMAND)
        {
            _paramToFaId = new SQLiteParameter(DbType.Guid);
            _command.Parameters.Add(_paramToFaId);
        }

        public async Task<long> CountAsync(Guid toFaId)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                // The parameter is set inside the callback, just before the reader opens.
                _paramToFaId.Value = toFaId;
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    return await SQLiteCommandHelper.ToLongAsync(reader);
                }
            });
        }
    }

    internal class FAMediatorFilesCounter : DisposableCommandQuery
    {
        const string COMMAND = "SELECT COUNT(*) FROM [famediator]";

        public FAMediatorFilesCounter(IConnectionPool connectionPool) : base(connectionPool, COMMAND)
        {
        }

        public async Task<long> CountAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    return await SQLiteCommandHelper.ToLongAsync(reader);
                }
            });
        }
    }
}
