/*
 * Reads all stored notifications and deserializes each one with ProtoSerializer into a
 * DNotification.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;
using System.IO;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class NotificationAllSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public NotificationAllSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "SELECT * FROM [notifications]" };
        }

        /// <summary>
        /// SELECT * is read by position, so this relies on the table's second column holding the
        /// serialized blob. Results are lazy, which keeps the reader open while the caller
        /// enumerates.
        /// </summary>
        public IEnumerable<DNotification> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read())
                    yield return Deserialize((byte[])reader.GetValue(1));
            }
        }

        private DNotification Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DNotification>(stream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
