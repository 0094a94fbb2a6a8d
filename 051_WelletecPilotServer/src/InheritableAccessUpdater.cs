/*
 * Stores or removes an object's inheritable access list in interitable_access, using two commands
 * bound to the same connection. UpdateAsync picks one of them per call. A non-empty list is
 * serialized with ProtoSerializer and written with REPLACE, and an empty list deletes the object's
 * row.
 */
using Welletec.Pilot.DataClasses;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    internal class InheritableAccessUpdater : IDisposable
    {
        private readonly SQLiteCommand _replaceCommand;
        private readonly SQLiteParameter _replaceParamId;
        private readonly SQLiteParameter _replaceParamAccess;
        private readonly SQLiteCommand _deleteCommand;
        private readonly SQLiteParameter _deleteParamId;

        public InheritableAccessUpdater(SQLiteConnection connection)
        {
            _replaceCommand = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [interitable_access] (object_id, access) VALUES (?, ?)"
            };
            _replaceParamId = new SQLiteParameter {DbType = DbType.Guid};
            _replaceParamAccess = new SQLiteParameter {DbType = DbType.Binary};
            _replaceCommand.Parameters.Add(_replaceParamId);
            _replaceCommand.Parameters.Add(_replaceParamAccess);

            _deleteCommand = new SQLiteCommand(connection)
            {
                CommandText = "DELETE FROM [interitable_access] WHERE object_id = ?"
            };
            _deleteParamId = new SQLiteParameter {DbType = DbType.Guid};
            _deleteCommand.Parameters.Add(_deleteParamId);
        }

        public async Task UpdateAsync(Guid objId, List<AccessRecord> access)
        {
            // An empty list is never stored as a blob, so InheritableAccessSelector finds no row
            // for that object and returns null. A null list makes Any throw ArgumentNullException.
            if (access.Any())
            {
                _replaceParamId.Value = objId;
                using (var stream = new MemoryStream())
                {
                    ProtoSerializer.Serialize(stream, access);
                    stream.Position = 0;
                    _replaceParamAccess.Value = stream.ToArray();
                }
                
                // If the new row clashes with an old one on a unique key, REPLACE removes the old
                // row first. The stored list is therefore swapped for the new one rather than
                // merged with it.
                await _replaceCommand.ExecuteNonQueryAsync();
            }
            else
            {
                _deleteParamId.Value = objId;
                await _deleteCommand.ExecuteNonQueryAsync();
            }
        }

        public void Dispose()
        {
            _replaceCommand.Dispose();
            _deleteCommand.Dispose();
        }
    }
}
