/*
 * Reads the newest changeset, or only its id, from the changesets table, where newest means the
 * largest id. Both commands are built without a connection and run through the pool's
 * ExecuteCommandAsync.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal class LastChangesetSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _lastChangesetCommand;
        private readonly SQLiteCommand _lastChangesetIdCommand;

        public LastChangesetSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _lastChangesetCommand = new SQLiteCommand { CommandText = "SELECT data FROM changesets order by id desc limit 1" };
            _lastChangesetIdCommand = new SQLiteCommand { CommandText = "SELECT MAX(id) FROM changesets" };
        }

        public async Task<DChangeset> SelectAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_lastChangesetCommand, async () =>
            {
                using (var reader = await _lastChangesetCommand.ExecuteReaderAsync())
                {
                    // With an empty table no row is read and null is returned. Otherwise the first
                    // column's blob is decoded by ChangesetSelector.Deserialize.
                    return await reader.ReadAsync()
                        ? ChangesetSelector.Deserialize((byte[]) reader.GetValue(0))
                        : null;
                }
            });
        }

        public async Task<long> SelectIdAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_lastChangesetIdCommand, async () =>
            {
                using (var reader = await _lastChangesetIdCommand.ExecuteReaderAsync())
                {
                    // MAX over an empty table still yields one row holding NULL, which the 'as
                    // long?' cast turns into null. So -1 comes back when there are no changesets,
                    // the same as when no row is read.
                    return await reader.ReadAsync()
                        ? (reader.GetValue(0) as long?) ?? -1
                        : -1;
                }
            });
        }

        public void Dispose()
        {
            _lastChangesetCommand.Dispose();
            _lastChangesetIdCommand.Dispose();
        }
    }
}
