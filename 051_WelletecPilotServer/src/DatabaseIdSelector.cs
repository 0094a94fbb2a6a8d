/*
 * Reads the single database identifier stored in [databaseid] as a Guid through the connection
 * pool. It returns Guid.Empty when no row exists.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    public class DatabaseIdSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;

        public DatabaseIdSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // Built without a connection; the command and the callback that reads it are both
            // handed to the pool's ExecuteCommandAsync when run.
            _command = new SQLiteCommand("SELECT [data] FROM [databaseid] WHERE [id] = ?");
            // The key is fixed at 0, the same key DatabaseIdUpdater writes, so the table is read
            // as a single row.
            _command.Parameters.Add(new SQLiteParameter { DbType = DbType.UInt32, Value = 0 });
        }

        public async Task<Guid> GetIdAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                var result = await _command.ExecuteScalarAsync();
                // ExecuteScalar gives null when no row has id 0, and that case becomes Guid.Empty
                // instead of reaching the cast.
                if (result == null)
                    return Guid.Empty;

                return (Guid)result;
            });

        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
