/*
 * Reads every pending settings change from [localsettingschanges] and decodes each blob into a
 * DSettingsChange. No ORDER BY is given, so rows come back in whatever order SQLite returns them.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class LocalSettingsChangesSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public LocalSettingsChangesSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT data FROM [localsettingschanges]"
            };
        }
        /// <summary>
        /// This is lazy: the query runs on the first MoveNext. The reader stays open until the
        /// sequence is fully read or its enumerator is disposed, and an empty table yields an empty
        /// sequence.
        /// </summary>
        public IEnumerable<DSettingsChange> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read())
                    yield return Deserialize((byte[])reader.GetValue(0));
            }
        }
        
        private DSettingsChange Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DSettingsChange>(stream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
