/*
 * Keeps one stored person record in the [current] table. Update serializes the person's Dto and
 * replaces whatever was stored before, and Select decodes the stored blobs back into DPerson
 * objects. The two commands share one connection, and the update command holds two statements so
 * the table is cleared before each write.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class CurrentPerson : IDisposable
    {
        private readonly SQLiteCommand _select;
        private readonly SQLiteCommand _update;
        private readonly SQLiteParameter _paramData;

        public CurrentPerson(SQLiteConnection connection)
        {
            _select = new SQLiteCommand(connection) { CommandText = "SELECT data FROM [current]" };

            // Deleting first leaves [current] with exactly one row after each Update, whatever key
            // the table has. The single ? belongs to the REPLACE statement, the only one with a
            // placeholder.
            _update = new SQLiteCommand(connection)
            {
                CommandText = "DELETE FROM [current]; REPLACE INTO [current] (data) VALUES (?)"
            };
            _paramData = new SQLiteParameter { DbType = DbType.Binary };
            _update.Parameters.Add(_paramData);
        }

        /// <summary>
        /// This is lazy: the query runs when enumeration begins, and it yields nothing if no person
        /// has been stored.
        /// </summary>
        public IEnumerable<DPerson> Select()
        {
            using (var reader = _select.ExecuteReader())
            {
                while (reader.Read())
                    yield return Deserialize((byte[])reader.GetValue(0));
            }
        }

        public void Update(INPerson person)
        {
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, person.Dto);
                stream.Position = 0;
                _paramData.Value = stream.ToArray();
            }
            _update.ExecuteNonQuery();
        }

        private DPerson Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DPerson>(stream);
            }
        }

        public void Dispose()
        {
            _select.Dispose();
            _update.Dispose();
        }


    }
}
