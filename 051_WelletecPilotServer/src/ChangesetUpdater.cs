/*
 * Writes a changeset back under a known Id. The object is serialized with ProtoSerializer and
 * stored with its Id and Identity in one REPLACE, so the row is rewritten whole rather than
 * patched column by column.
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
    internal class ChangesetUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;

        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramIdentity;
        private readonly SQLiteParameter _paramData;

        public ChangesetUpdater(SQLiteConnection connection)
        {
            // REPLACE deletes any existing row that conflicts on a unique key and then inserts the
            // new values. A call with an Id not yet stored therefore creates the row instead of
            // failing.
            _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [changesets] (id, identity, data) VALUES (?,?,?)" };

            _paramId = new SQLiteParameter { DbType = DbType.Int64 };
            _paramIdentity = new SQLiteParameter { DbType = DbType.Guid };
            _paramData = new SQLiteParameter { DbType = DbType.Binary };

            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramIdentity);
            _command.Parameters.Add(_paramData);
        }

        public async Task UpdateAsync(DChangeset changeset)
        {
            _paramId.Value = changeset.Id;
            _paramIdentity.Value = changeset.Identity;
            
            using (var memory = new MemoryStream())
            {
                ProtoSerializer.Serialize(memory, changeset);
                memory.Position = 0;
                _paramData.Value = memory.ToArray();
            }

            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
