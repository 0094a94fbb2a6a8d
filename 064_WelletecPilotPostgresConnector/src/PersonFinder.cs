/*
 * Loads a person by integer id and returns the deserialized person with the stored password
 * column. No matching row gives (null, empty string). A row whose data column is not a byte array
 * throws SqlNullValueException, so a missing person and a broken record can be told apart.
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
    public class PersonFinder : DisposableCommandBase
    {
        private const string COMMAND = "SELECT password, data FROM people WHERE id = @id";

        private readonly NpgsqlParameter _paramId;

        public PersonFinder(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@id" };
            _command.Parameters.Add(_paramId);
        }

        public async Task<(DPerson person, string passwordHash)> SelectAsync(int id)
        {
            _paramId.Value = id;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                if (!await reader.ReadAsync())
                    return (null, String.Empty);

                // Column 1 is the data and column 0 the password, following the SELECT order.
                if (!(reader.GetValue(1) is byte[] bytes))
                    throw new System.Data.SqlTypes.SqlNullValueException();

                using (var stream = new MemoryStream(bytes))
                {
                    var passwordHash = reader.GetString(0);
                    return (ProtoSerializer.Deserialize<DPerson>(stream), passwordHash);
                }
            }
        }
    }
}
