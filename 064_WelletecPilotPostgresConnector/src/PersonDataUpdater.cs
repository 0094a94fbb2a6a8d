/*
 * Updates an existing person's serialized data, login and last_change in the people table, keyed
 * by integer id. Any failure is wrapped in an NpgsqlException that names the person. It never
 * inserts a row, and it leaves the password column unchanged.
 */
using Welletec.Pilot.Common;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Npgsql;
using NpgsqlTypes;

namespace Welletec.Pilot.PostgresConnector
{
    public class PersonDataUpdater : DisposableCommandBase, IPersonUpdater
    {
        /// <summary>
        /// A plain UPDATE: an id with no row changes nothing, and since the row count is ignored,
        /// no error is raised for it.
        /// </summary>
        private const string COMMAND = "UPDATE people SET data = @data, login = @login, last_change = @last_change WHERE id = @id";

        private readonly NpgsqlParameter _paramId;
        private readonly NpgsqlParameter _paramData;
        private readonly NpgsqlParameter _paramLogin;        
        private readonly NpgsqlParameter _paramLastChange;

        public PersonDataUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter{ NpgsqlDbType = NpgsqlDbType.Integer, ParameterName= "@id" };
            _paramData = new NpgsqlParameter {NpgsqlDbType = NpgsqlDbType.Bytea, ParameterName = "@data"};
            _paramLogin = new NpgsqlParameter {DbType = DbType.String, ParameterName = "@login"};            
            _paramLastChange = new NpgsqlParameter {DbType = DbType.Int64, ParameterName = "@last_change"};
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramLogin);
            _command.Parameters.Add(_paramLastChange);
        }

        public async Task UpdateAsync(DPerson person)
        {
            try
            {
                _paramId.Value = person.Id;
                _paramLogin.Value = person.Login;
                _paramLastChange.Value = person.LastChange;
                using (var stream = new MemoryStream())
                {
                    ProtoSerializer.Serialize(stream, person);
                    _paramData.Value = stream.ToArray();
                }
                await _command.ExecuteNonQueryAsync();
            }
            catch (System.Exception e)
            {
                // The wrapper covers serialization and parameter errors as well as database
                // errors. The null-conditional access keeps the message buildable even when person
                // itself was null and caused the failure.
                throw new NpgsqlException($"Error while updating person data. Person ID: {person?.Id}, Login: {person?.Login}", e);
            }
        }
    }
}
