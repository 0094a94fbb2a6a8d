/*
 * Writes the database identifier Guid into the row keyed 0 of [databaseid] on the caller's
 * connection, replacing any earlier value.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Security.Cryptography;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal class DatabaseIdUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public DatabaseIdUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand("REPLACE INTO [databaseid] (id, data) VALUES (?, ?)", connection);
            _paramId = new SQLiteParameter { DbType = DbType.Guid };
            // Parameters are positional, so the add order must match the VALUES list: the fixed
            // key 0 first, then the Guid.
            _command.Parameters.Add(new SQLiteParameter { DbType = DbType.UInt32, Value = 0 });
            _command.Parameters.Add(_paramId);
        }

        public async System.Threading.Tasks.Task UpdateAsync(Guid dbId)
        {
            // Only the Guid changes between calls; the key stays 0, so repeated calls keep
            // overwriting one row.
            _paramId.Value = dbId;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
