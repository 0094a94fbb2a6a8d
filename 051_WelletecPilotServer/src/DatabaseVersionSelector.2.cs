/*
 * Reads SQLite's user_version value through the connection pool, and treats a missing or
 * non-integer value as version 0.
 */
using System;
using System.Data;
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
            _commandVersion = new SQLiteCommand { CommandText = "PRAGMA user_version"};
        }

        public async Task<long> GetVersionAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_commandVersion, async () =>
            {
                using (var reader = await _commandVersion.ExecuteReaderAsync())
                {
                    return await GetValueAsync(reader);
                }
            });
        }

        private static async Task<long> GetValueAsync(DbDataReader reader)
        {
            // If the reader yields no row, the version is 0.
            if (!await reader.ReadAsync())
                return 0;

            // Integers come back boxed as long; anything else, such as DBNull, fails the as-cast
            // and falls back to 0.
            return (reader.GetValue(0) as long?) ?? 0;
        }

        public void Dispose()
        {
            _commandVersion.Dispose();
        }
    }
}
