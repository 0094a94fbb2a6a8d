using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    public class DatabaseVersionSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _commandVersion;

        public DatabaseVersionSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _commandVersion = new SQLiteCommand { CommandText = "PRAGMA user_version" };
        }

        public async Task<long> GetVersionAsync()
        {
            // The command is created without a connection and is handed to the pool together with
            // the delegate that runs it.
            return await _connectionPool.ExecuteCommandAsync(_commandVersion, async () =>
            {
                using (var reader = await _commandVersion.ExecuteReaderAsync())
                {
                    return await GetValueAsync(reader);
                }
            });
        }

        /// <summary>
        /// If no row comes back, the result is 0. A value that is not a boxed long, such as DBNull,
        /// also gives 0 through the as-cast.
        /// </summary>
        private static async Task<long> GetValueAsync(DbDataReader reader)
        {
            if (!await reader.ReadAsync()) return 0;
            return reader.GetValue(0) as long? ?? 0;
        }

        public void Dispose()
        {
            _commandVersion.Dispose();
        }
    }
}
