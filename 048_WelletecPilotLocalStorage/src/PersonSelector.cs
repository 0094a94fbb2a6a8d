/*
 * Loads every person in the people table, deserializing each stored blob with ProtoSerializer into
 * a DPerson.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class PersonSelector : IDisposable
    {
        private readonly SQLiteCommand _command;

        public PersonSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "SELECT data FROM [people]" };
        }

        /// <summary>
        /// All rows are read before returning, so the reader is closed once the list is built. An
        /// empty table gives an empty list, and a NULL data value fails the byte[] cast.
        /// </summary>
        public IReadOnlyList<DPerson> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                var result = new List<DPerson>();
                while (reader.Read())
                {
                    var person = Deserialize((byte[])reader.GetValue(0));
                    result.Add(person);
                }

                return result;
            }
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
            _command.Dispose();
        }
    }
}
