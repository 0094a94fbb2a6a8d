/*
 * Finds a person by login, ignoring letter case on both sides, and returns the deserialized person
 * together with the stored password column. A missing login gives (null, empty string). A row
 * whose data is not a byte array throws SqlNullValueException.
 */
using Welletec.Pilot.Common;
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class PersonChecker : DisposableCommandBase
    {
        /// <summary>
        /// lower() on both sides makes "AbC" and "abc" match; only the first returned row is used.
        /// </summary>
        private const string COMMAND = "SELECT password, data FROM people WHERE lower(login) = lower(@login)";

        private readonly NpgsqlParameter _paramLogin;

        public PersonChecker(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramLogin = new NpgsqlParameter { DbType = DbType.String, ParameterName = "@login" };
            _command.Parameters.Add(_paramLogin);
        }

        public async Task<(DPerson person, string passwordHash)> SelectAsync(string login)
        {
            _paramLogin.Value = login;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                if (!await reader.ReadAsync())
                    return (null, String.Empty);

                if (!(reader.GetValue(1) is byte[] bytes))
                    throw new System.Data.SqlTypes.SqlNullValueException();

                using (var stream = new MemoryStream(bytes))
                {
                    // Column 0 is the password and column 1 the data, following the SELECT order.
                    var passwordHash = reader.GetString(0);
                    return (ProtoSerializer.Deserialize<DPerson>(stream), passwordHash);
                }
            }
        }
    }
}
