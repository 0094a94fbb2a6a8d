/*
 * Writes a person's serialized data, login and last_change into that person's existing [people]
 * row on the caller's connection. The password column is not part of this statement;
 * PersonPasswordUpdater writes it separately.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    public class PersonDataUpdater : IPersonUpdater
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramData;
        private readonly SQLiteParameter _paramLogin;
        private readonly SQLiteParameter _paramLastChange;

        public PersonDataUpdater(SQLiteConnection connection)
        {
            // UPDATE only touches an existing row: an id with no row changes nothing and does not
            // insert one.
            _command = new SQLiteCommand(connection) { CommandText = "UPDATE people SET data = @data, login = @login, last_change = @last_change WHERE id = @id;" };
            _paramId = new SQLiteParameter("@id", DbType.Int32);
            _paramData = new SQLiteParameter("@data", DbType.Binary);
            _paramLogin = new SQLiteParameter("@login", DbType.String);
            _paramLastChange = new SQLiteParameter() { ParameterName = "@last_change", DbType = DbType.Int64 };
            // The parameters are named, so their add order need not follow the SQL text.
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramLogin);
            _command.Parameters.Add(_paramLastChange);
        }

        public async Task UpdateAsync(DPerson person)
        {
            _paramId.Value = person.Id;
            // The login is written to its own column, which PersonChecker queries by name.
            _paramLogin.Value = person.Login;
            _paramLastChange.Value = person.LastChange;
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, person);
                // ToArray copies the whole serialized buffer, so the bytes outlive the disposed
                // stream.
                _paramData.Value = stream.ToArray();
            }
            await _command.ExecuteNonQueryAsync();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
