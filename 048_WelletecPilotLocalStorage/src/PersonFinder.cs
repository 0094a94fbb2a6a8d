/*
 * Loads one person by id from the people table and deserializes the stored blob with
 * ProtoSerializer into a DPerson.
 */
using System;
using System.Data.SQLite;
using System.Data.SqlTypes;
using System.IO;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class PersonFinder : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public PersonFinder(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "SELECT data FROM [people] WHERE id = ?" };
            _paramId = new SQLiteParameter { DbType = System.Data.DbType.String };

            _command.Parameters.Add(_paramId);
        }

        /// <summary>
        /// There are three outcomes. No row gives null. A row whose data is NULL or not a byte
        /// array throws SqlNullValueException. Otherwise the decoded person from the first matching
        /// row is returned.
        /// </summary>
        public DPerson Select(int id)
        {
            _paramId.Value = id;

            using (var reader = _command.ExecuteReader())
            {
                if (!reader.Read())
                {
                    return null;
                }

                var bytes = reader.GetValue(0) as byte[];
                if (bytes == null)
                    throw new SqlNullValueException();

                using (var stream = new MemoryStream(bytes))
                    return ProtoSerializer.Deserialize<DPerson>(stream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
