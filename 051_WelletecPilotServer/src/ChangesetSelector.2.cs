/*
 * Reads changesets whose id falls in an inclusive range from SQLite. Each row's blob is
 * deserialized into a DChangeset, and its Identity and Id are then set from the row's columns. One
 * command and its two parameters are built once and reused. Each call sets their values inside the
 * callback it passes to the connection pool's ExecuteCommandAsync.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public class ChangesetSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        /// <summary>
        /// Shared by every call; only the parameter values change per call.
        /// </summary>
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramFirst;
        private readonly SQLiteParameter _paramLast;

        public ChangesetSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand
            {
                CommandText = "SELECT data, identity, id FROM [changesets] WHERE id >= ? AND id <= ?"
            };
            _paramFirst = new SQLiteParameter { DbType = DbType.Int64 };
            _paramLast = new SQLiteParameter { DbType = DbType.Int64 };
            // Parameters are positional, so they must be added in this order to match the two
            // placeholders.
            _command.Parameters.Add(_paramFirst);
            _command.Parameters.Add(_paramLast);
        }

        public async Task<IReadOnlyList<DChangeset>> SelectAsync(long first, long last)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                // For example, (5, 7) returns the rows with id 5, 6 and 7 that exist, and first
                // greater than last returns an empty list.
                _paramFirst.Value = first;
                _paramLast.Value = last;

                using var reader = await _command.ExecuteReaderAsync();

                var changesets = new List<DChangeset>();
                while (await reader.ReadAsync())
                {
                    var changeset = Deserialize((byte[])reader.GetValue(0));
                    // Column values replace any Identity or Id held in the blob.
                    changeset.Identity = reader.GetGuid(1);
                    changeset.Id = reader.GetInt64(2);
                    changesets.Add(changeset);
                }

                return changesets;
            });
        }

        internal static DChangeset Deserialize(byte[] bytes)
        {
            using var stream = new System.IO.MemoryStream(bytes);
            return ProtoSerializer.Deserialize<DChangeset>(stream);
        }

        public void Dispose()
        {
            // Only the command is disposed; the pool is not.
            _command.Dispose();
        }
    }
}
