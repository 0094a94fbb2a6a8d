/*
 * Reads every changeset stored as a serialized blob in the changesets table and deserializes each
 * one with ProtoSerializer into a DChangeset.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;
using System.IO;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class ChangesetSelectorOld : IDisposable
    {
        private readonly SQLiteCommand _command;

        public ChangesetSelectorOld(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "SELECT data FROM [changesets]" };
        }

        /// <summary>
        /// Results are produced lazily as the caller enumerates. The data reader therefore stays
        /// open until the loop finishes or the enumerator is disposed. A NULL data value fails the
        /// byte[] cast.
        /// </summary>
        public IEnumerable<DChangeset> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read())
                    yield return Deserialize((byte[])reader.GetValue(0));
            }
        }

        private DChangeset Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DChangeset>(stream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
