/*
 * Saves one person into the people table keyed by the person's Int32 id, with the Dto serialized
 * by ProtoSerializer as the data blob.
 */
using System;
using System.Data.SQLite;
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class PersonUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramData;

        public PersonUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [people] (id, data) VALUES (?, ?)" };
            _paramId = new SQLiteParameter { DbType = System.Data.DbType.Int32 };
            _paramData = new SQLiteParameter { DbType = System.Data.DbType.Binary };

            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
        }

        /// <summary>
        /// REPLACE removes a row that conflicts on the key and inserts the new one, so the same
        /// call both adds and updates. The blob is fully built before the command runs.
        /// </summary>
        public void Update(INPerson person)
        {
            _paramId.Value = person.Id;
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, person.Dto);
                stream.Position = 0;
                _paramData.Value = stream.ToArray();
            }

            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
