/*
 * Loads one changeset by its Identity Guid and rebuilds it from the stored data blob with
 * ProtoSerializer. The command is built without a connection, and each lookup runs through the
 * pool's ExecuteCommandAsync.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    internal class ChangesetFinder : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramIdentity;

        public ChangesetFinder(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand { CommandText = "SELECT data FROM [changesets] WHERE identity == ?" };

            _paramIdentity = new SQLiteParameter { DbType = DbType.Guid };

            _command.Parameters.Add(_paramIdentity);
        }

        public async Task<DChangeset> FindAsync(Guid identity)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                _paramIdentity.Value = identity;
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    // Returns null when no row has that identity. When several rows match, only
                    // the first row read is decoded.
                    return await reader.ReadAsync() ? Deserialize((byte[])reader.GetValue(0)) : null;
                }
            });
        }

        /// <summary>
        /// Decodes a blob in the format that ChangesetCreator and ChangesetUpdater write to the
        /// data column.
        /// </summary>
        private DChangeset Deserialize(byte[] bytes)
        {
            using (var memory = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DChangeset>(memory);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
