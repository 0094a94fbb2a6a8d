/*
 * Replaces the password value stored for one person id, on the caller's connection, leaving the
 * rest of the row untouched.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server
{
    public class PersonPasswordUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramPassword;

        public PersonPasswordUpdater(SQLiteConnection connection)
        {
            // An UPDATE with no matching id changes no rows and raises no error.
            _command = new SQLiteCommand(connection) { CommandText = "UPDATE people SET password = @password WHERE id = @id;" };
            _paramId = new SQLiteParameter("@id", DbType.Int32);
            _paramPassword = new SQLiteParameter("@password", DbType.String);
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramPassword);
        }

        public async Task UpdateAsync(int personId, string hash)
        {
            _paramId.Value = personId;
            // The string is stored exactly as passed; nothing here hashes or checks it.
            _paramPassword.Value = hash;
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
