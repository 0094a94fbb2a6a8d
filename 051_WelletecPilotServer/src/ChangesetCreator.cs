/*
 * Stores a new changeset. The object is serialized with ProtoSerializer into the data blob beside
 * its Identity, and the row id SQLite assigns is written back to changeset.Id and returned. The
 * command and its parameters are built once and rebound on each call. The blob is written before
 * Id is assigned, so it carries the Id the changeset had on entry.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal class ChangesetCreator : IDisposable
    {
        private readonly SQLiteCommand _command;

        private readonly SQLiteParameter _paramIdentity;
        private readonly SQLiteParameter _paramData;

        public ChangesetCreator(SQLiteConnection connection)
        {
            // Both statements run in one command, so last_insert_rowid() reports the id of the row
            // this INSERT just added on the connection.
            _command = new SQLiteCommand(connection) { CommandText = "INSERT INTO [changesets] (identity, data) VALUES (?,?); SELECT last_insert_rowid();" };

            _paramIdentity = new SQLiteParameter { DbType = DbType.Guid };
            _paramData = new SQLiteParameter { DbType = DbType.Binary };

            _command.Parameters.Add(_paramIdentity);
            _command.Parameters.Add(_paramData);
        }

        public async Task<long> CreateAsync(DChangeset changeset)
        {
            _paramIdentity.Value = changeset.Identity;

            using (var memory = new MemoryStream())
            {
                ProtoSerializer.Serialize(memory, changeset);
                memory.Position = 0;
                _paramData.Value = memory.ToArray();
            }
            
            var result = await _command.ExecuteScalarAsync();
            changeset.Id = Convert.ToInt64(result);
            return changeset.Id;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
