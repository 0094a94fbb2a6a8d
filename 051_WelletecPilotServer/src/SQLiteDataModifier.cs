/*
 * Rewrites parts of existing rows in the people table, using commands bound to the
 * SQLiteConnection given to each constructor. PersonDataUpdater replaces the serialised person
 * together with its login and last_change columns. PersonPasswordUpdater changes only the password
 * column. Both use UPDATE, so an id with no matching row changes nothing and raises no error.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public class PersonDataUpdater : IPersonUpdater, IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramData;
        private readonly SQLiteParameter _paramLogin;
        private readonly SQLiteParameter _paramLastChange;

        public PersonDataUpdater(SQLiteConnection connection)
        {
            // The parameters are named, so the order of the Add calls below does not affect
            // binding.
            _command = new SQLiteCommand(connection) { CommandText = "UPDATE people SET data = @data, login = @login, last_change = @last_change WHERE id = @id;" };
            _paramId = new SQLiteParameter("@id", System.Data.DbType.Int32);
            _paramData = new SQLiteParameter("@data", System.Data.DbType.Binary);
            _paramLogin = new SQLiteParameter("@login", System.Data.DbType.String);
            _paramLastChange = new SQLiteParameter { ParameterName = "@last_change", DbType = System.Data.DbType.Int64 };
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramLogin);
            _command.Parameters.Add(_paramLastChange);
        }

        public async Task UpdateAsync(DPerson person)
        {
            _paramId.Value = person.Id;
            // Login is kept in its own column because PersonChecker looks people up by it with a
            // case-insensitive match.
            _paramLogin.Value = person.Login;
            _paramLastChange.Value = person.LastChange;
            using (var stream = new MemoryStream())
            {
                // The whole person goes into the data column, which PersonSelector, PersonChecker
                // and PersonFinder later deserialise.
                ProtoSerializer.Serialize(stream, person);
                _paramData.Value = stream.ToArray();
            }

            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }

    /// <summary>
    /// The password is stored apart from the serialised data, and PersonChecker and PersonFinder
    /// return it next to the person. The string the caller passes as hash is written exactly as
    /// given; no hashing happens here.
    /// </summary>
    public class PersonPasswordUpdater : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramPassword;

        public PersonPasswordUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "UPDATE people SET password = @password WHERE id = @id;" };
            _paramId = new SQLiteParameter("@id", System.Data.DbType.Int32);
            _paramPassword = new SQLiteParameter("@password", System.Data.DbType.String);
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramPassword);
        }

        public async Task UpdateAsync(int personId, string hash)
        {
            _paramId.Value = personId;
            _paramPassword.Value = hash;

            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
