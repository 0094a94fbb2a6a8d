/*
 * Loads the changesets whose id lies in an inclusive range from SQLite, turning each stored blob
 * into a DChangeset through ProtoSerializer. One command and its two parameters are built once and
 * reused for every query. Each query runs through the connection pool's ExecuteCommandAsync, which
 * is handed the command, and the bounds are set inside the callback. Dispose releases the command.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    public class ChangesetSelector :IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramFirst;
        private readonly SQLiteParameter _paramLast;
        public ChangesetSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // Positional ? placeholders bind in the order the parameters are added below, so
            // _paramFirst must be added before _paramLast.
            _command = new SQLiteCommand { CommandText = "SELECT data, identity, id FROM [changesets] WHERE id >= ? AND id <= ?" };
            _paramFirst = new SQLiteParameter { DbType = DbType.Int64 };
            _paramLast = new SQLiteParameter { DbType = DbType.Int64 };

            _command.Parameters.Add(_paramFirst);
            _command.Parameters.Add(_paramLast);
        }

        public async Task<IReadOnlyList<DChangeset>> SelectAsync(long first, long last)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                _paramFirst.Value = first;
                _paramLast.Value = last;
                
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    // Both bounds are inclusive; if first is greater than last, for example 5 and
                    // 3, no row matches and the list is empty.
                    var result = new List<DChangeset>();
                    while (await reader.ReadAsync())
                    {
                        // Ordinals follow the SELECT order: 0 data, 1 identity, 2 id.
                        var changeset = Deserialize((byte[])reader.GetValue(0));
                        // Identity and Id come from their own columns and overwrite whatever the
                        // blob held.
                        changeset.Identity = reader.GetGuid(1);
                        changeset.Id = reader.GetInt64(2);
                        result.Add(changeset);
                    }
                    return result;
                }
            });
        }
        
        internal static DChangeset Deserialize(byte[] bytes)
        {
            using (var ms = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DChangeset>(ms);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
