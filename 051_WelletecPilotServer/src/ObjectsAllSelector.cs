/*
 * Loads every stored object by reading each row's data blob from the objects table and
 * deserializing it with protobuf-net into a DObject, reusing one command that the owner disposes.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Welletec.Pilot.DataClasses;
using ProtoBuf;

namespace Welletec.Pilot.Server
{
    class ObjectsAllSelector: IDisposable
    {
        private readonly SQLiteCommand _command;

        public ObjectsAllSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT data FROM [objects]"
            };
        }

        /// <summary>
        /// Lazy: the query runs only once enumeration starts, and the reader closes when
        /// enumeration finishes or the enumerator is disposed.
        /// </summary>
        internal IEnumerable<DObject> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                while (reader.Read())
                    yield return Deserialize(reader.GetValue(0) as byte[]);
            }
        }

        private DObject Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return Serializer.Deserialize<DObject>(stream);
            }
        }
        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
