/*
 * Counts all famediator rows through the connection pool, reading the single COUNT(*) result with
 * SQLiteCommandHelper.ToLongAsync.
 */
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    internal class FAMediatorFilesCounter : DisposableCommandQuery
    {
        private const string COMMAND = @"SELECT COUNT(*) FROM [famediator]";

        public FAMediatorFilesCounter(IConnectionPool connectionPool) : base(connectionPool, COMMAND) { }

        public async Task<long> CountAsync()
        {
            return await _connectionPool
                .ExecuteCommandAsync(_command, 
                async () =>
                {
                    // COUNT(*) without GROUP BY always returns exactly one row, zero for an empty
                    // table.
                    using (var reader = await _command.ExecuteReaderAsync())
                    {
                        return await SQLiteCommandHelper.ToLongAsync(reader);
                    }
                });
        }
    }
}
