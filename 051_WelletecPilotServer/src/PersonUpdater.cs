/*
 * Saves a person into the people table as an upsert keyed on id. A new id inserts a row; an
 * existing id has its login, password, data and last_change replaced with no concurrency check.
 * The password column receives the hash argument as given, while the whole DPerson is serialized
 * with ProtoSerializer into data.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    public class PersonUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;

        private readonly SQLiteParameter _paramLogin;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramPassword;
        private readonly SQLiteParameter _paramData;
        private readonly SQLiteParameter _paramLastChange;

        public PersonUpdater(SQLiteConnection connection)
        {
            // Unlike ObjectUpdater, this DO UPDATE has no WHERE, so the last writer wins whatever
            // the stored last_change is.
            _command = new SQLiteCommand(connection) {CommandText = "INSERT INTO people (id, login, password, data, last_change) "+
                                                                    "VALUES (@id, @login, @password, @data, @last_change) "+
                                                                    "ON CONFLICT (id) "+
                                                                    "DO UPDATE SET login = excluded.login, "+
                                                                    "password = excluded.password, "+ 
                                                                    "data = excluded.data, "+
                                                                    "last_change = excluded.last_change" };

            _paramId = new SQLiteParameter() { ParameterName = "@id", DbType = DbType.Int32 };
            _paramLogin = new SQLiteParameter() {ParameterName = "@login", DbType = DbType.String};
            _paramPassword = new SQLiteParameter() { ParameterName = "@password", DbType = DbType.String };
            _paramData = new SQLiteParameter() { ParameterName = "@data", DbType = DbType.Binary };
            _paramLastChange = new SQLiteParameter() { ParameterName = "@last_change", DbType = DbType.Int64 };

            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramLogin);
            _command.Parameters.Add(_paramPassword);
            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramLastChange);
        }

        /// <summary>
        /// Example: calling twice with the same person.Id, first with hash A and then with hash B,
        /// leaves one row. Its password is B, and its other columns come from the second call.
        /// </summary>
        public async Task UpdateAsync(DPerson person, string hash)
        {
            _paramId.Value = person.Id;
            _paramLogin.Value = person.Login;
            _paramPassword.Value = hash;
            // last_change is written from person.LastChange as supplied; this method does not
            // compute or increment it.
            _paramLastChange.Value = person.LastChange;

            using (var memory = new MemoryStream())
            {
                ProtoSerializer.Serialize(memory, person);
                memory.Position = 0;
                _paramData.Value = memory.ToArray();
            }

            // The number of changed rows is not checked, so an insert and an update look the same
            // to the caller.
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
