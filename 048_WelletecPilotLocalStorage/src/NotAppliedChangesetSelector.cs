/*
 * Returns every row of [not_applied_changesets], decoding each stored blob into a DChangesetData
 * through ProtoSerializer. NotAppliedChangesetUpdater writes these rows.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class NotAppliedChangesetSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public NotAppliedChangesetSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT data FROM [not_applied_changesets]"
            };
        }

        /// <summary>
        /// This is an iterator, so nothing runs until enumeration. Nothing here deletes the rows it
        /// reads, so the same changesets come back on the next call.
        /// </summary>
        public IEnumerable<DChangesetData> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read())
                    yield return Deserialize((byte[])reader.GetValue(0));
            }
        }

        private DChangesetData Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DChangesetData>(stream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
