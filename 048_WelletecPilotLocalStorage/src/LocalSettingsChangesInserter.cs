/*
 * Queues a settings change by inserting its identity and its protobuf-serialized Dto as a row in
 * [localsettingschanges]. LocalSettingsChangesSelector reads these rows back, and
 * LocalSettingsChangesDeletor removes them by identity.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class LocalSettingsChangesInserter : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramIdentity;
        private readonly SQLiteParameter _paramData;

        public LocalSettingsChangesInserter(SQLiteConnection connection)
        {
            // This is a plain INSERT rather than REPLACE, so a row clashing on a unique key is not
            // overwritten; the statement fails instead.
            _command = new SQLiteCommand(connection)
            {
                CommandText = "INSERT INTO [localsettingschanges] (identity, data) VALUES (?, ?)"
            };
            _paramIdentity = new SQLiteParameter() { DbType = DbType.Guid };
            _paramData = new SQLiteParameter { DbType = DbType.Binary };

            _command.Parameters.Add(_paramIdentity);
            _command.Parameters.Add(_paramData);
        }
        
        public void Insert(INSettingsChange change)
        {
            _paramIdentity.Value = change.Identity;
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, change.Dto);
                stream.Position = 0;
                _paramData.Value = stream.ToArray();
            }
            // The insert runs only after both values are bound, so if serialization throws, no row
            // is added.
            _command.ExecuteNonQuery();
        }
        
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
