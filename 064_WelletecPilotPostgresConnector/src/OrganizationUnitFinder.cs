/*
 * Looks up one organisation unit by integer id and deserializes its stored data. It returns null
 * when no row matches. It throws SqlNullValueException when a row exists but its data is NULL or
 * not a byte array, so callers can tell a missing unit from an empty one.
 */
using Welletec.Pilot.Common;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class OrganizationUnitFinder : DisposableCommandBase
    {
        private const string COMMAND = "SELECT data FROM organisationunits WHERE id = @id";

        private readonly NpgsqlParameter _paramId;

        public OrganizationUnitFinder(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@id" };
            _command.Parameters.Add(_paramId);
        }

        public async Task<DOrganisationUnit> FindAsync(int id)
        {
            _paramId.Value = id;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                if (!await reader.ReadAsync())
                    return null;

                // The pattern match both checks the type and binds bytes for the stream below.
                if (!(reader.GetValue(0) is byte[] bytes))
                    throw new System.Data.SqlTypes.SqlNullValueException();

                using (var stream = new MemoryStream(bytes))
                {
                    return ProtoSerializer.Deserialize<DOrganisationUnit>(stream);
                }
            }
        }
    }
}
