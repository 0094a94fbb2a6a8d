/*
 * Stores and reads a GUID that identifies a database, kept in the databaseid table as one row with
 * id 0. DatabaseIdSelector reads it through the connection pool, and its static ReadFromFile opens
 * a database file just long enough to do so. DatabaseIdUpdater writes the GUID with REPLACE
 * through a SQLiteConnection.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    public class DatabaseIdSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;

        public static Guid ReadFromFile(string databaseFullPath)
        {
            // A missing or zero-byte file returns Guid.Empty without opening a connection.
            if (!File.Exists(databaseFullPath) || new FileInfo(databaseFullPath).Length == 0)
                return Guid.Empty;

            // The using blocks unwind in reverse order, so the selector is disposed before the
            // connection. GetResult blocks the thread until GetIdAsync completes.
            using (var connection = new DatabaseConnector().Connect(databaseFullPath, false))
            using (var selector = new DatabaseIdSelector(connection.AsConnectionPool()))
            {
                return selector.GetIdAsync().GetAwaiter().GetResult();
            }
        }

        public DatabaseIdSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand("SELECT [data] FROM [databaseid] WHERE [id] = ?");
            // The id parameter is fixed at 0 for the command's lifetime, matching the only row
            // DatabaseIdUpdater writes.
            _command.Parameters.Add(new SQLiteParameter { DbType = DbType.UInt32, Value = 0 });
        }

        public async Task<Guid> GetIdAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                var value = await _command.ExecuteScalarAsync();
                // With no row, ExecuteScalarAsync gives null, which is reported as Guid.Empty;
                // otherwise the value is unboxed as a Guid.
                if (value == null)
                    return Guid.Empty;

                return (Guid)value;
            });
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    class DatabaseIdUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public DatabaseIdUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand("REPLACE INTO [databaseid] (id, data) VALUES (?, ?)", connection);
            _paramId = new SQLiteParameter { DbType = DbType.Guid };
            // The first ? is always 0, so every update replaces the same single row.
            _command.Parameters.Add(new SQLiteParameter { DbType = DbType.UInt32, Value = 0 });
            _command.Parameters.Add(_paramId);
        }

        public async Task UpdateAsync(Guid dbId)
        {
            _paramId.Value = dbId;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

}
