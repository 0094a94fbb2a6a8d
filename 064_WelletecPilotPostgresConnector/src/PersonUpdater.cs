/*
 * Creates or fully replaces a person row in people. The id, login, password hash,
 * protobuf-serialized person data and last_change are bound to one reusable command and written as
 * an upsert. Unlike the separate data and password updaters, this path writes every column at once
 * and also creates the row when it is missing.
 */
using Welletec.Pilot.Common;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class PersonUpdater : DisposableCommandBase
    {
        /// <summary>
        /// On conflict, every column, including password, is overwritten with the new values, so
        /// passing a different hash here changes the stored password.
        /// </summary>
        private const string COMMAND =
            "INSERT INTO people (id, login, password, data, last_change) VALUES (@id, @login , @password, @data, @last_change)" +
            " ON CONFLICT (id) DO UPDATE SET login = excluded.login, password = excluded.password, data = excluded.data, last_change = excluded.last_change";

        private readonly NpgsqlParameter _paramLogin;        
        private readonly NpgsqlParameter _paramId;
        private readonly NpgsqlParameter _paramPassword;
        private readonly NpgsqlParameter _paramData;
        private readonly NpgsqlParameter _paramLastChange;

        public PersonUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter {DbType = DbType.Int32, ParameterName = "@id"};
            _paramLogin = new NpgsqlParameter {DbType = DbType.String, ParameterName = "@login"};
            _paramPassword = new NpgsqlParameter {DbType = DbType.String, ParameterName = "@password"};
            _paramData = new NpgsqlParameter {DbType = DbType.Binary, ParameterName = "@data"};
            _paramLastChange = new NpgsqlParameter {DbType = DbType.Int64, ParameterName = "@last_change"};
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramLogin);
            _command.Parameters.Add(_paramPassword);
            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramLastChange);
        }


        /// <summary>
        /// The password column takes the hash argument. Login and last_change are copied from the
        /// person into their own columns next to the serialized copy.
        /// </summary>
        public async Task UpdateAsync(DPerson person, string hash)
        {
            _paramId.Value = person.Id;
            _paramLogin.Value = person.Login;
            _paramPassword.Value = hash;
            _paramLastChange.Value = person.LastChange;
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, person);
                stream.Position = 0;
                _paramData.Value = stream.ToArray();
            }

            await _command.ExecuteNonQueryAsync();
        }
    }
}
