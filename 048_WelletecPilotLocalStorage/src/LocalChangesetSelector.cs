/*
 * Reads every stored local changeset from localchangesets and deserializes each blob with
 * ProtoSerializer into a DChangesetData, the reverse of LocalChangesetInserter's encoding.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;
using System.IO;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class LocalChangesetSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public LocalChangesetSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "SELECT data FROM [localchangesets]" };
        }

        /// <summary>
        /// Lazy iterator: the reader stays open while the caller enumerates and closes when the
        /// loop ends or the enumerator is disposed. A NULL data column fails the byte[] cast.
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
