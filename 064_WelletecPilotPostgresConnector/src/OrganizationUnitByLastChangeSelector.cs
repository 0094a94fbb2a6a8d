/*
 * Fetches the organisation units changed after a given change number and deserializes each stored
 * data blob into a DOrganisationUnit. SelectAsync sets the parameter, reads the first column of
 * every matching row and passes it to Deserialize.
 */
using Welletec.Pilot.Common;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class OrganizationUnitByLastChangeSelector : DisposableCommandBase
    {
        /// <summary>
        /// The comparison is strict, so passing the last change already seen returns only newer
        /// rows. Example: with 41, a row at 41 is skipped and a row at 42 is returned.
        /// </summary>
        private const string COMMAND = "SELECT data FROM organisationunits WHERE last_change > @lastKnownChange";

        private readonly NpgsqlParameter _paramLastKnownChange;

        public OrganizationUnitByLastChangeSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramLastKnownChange = new NpgsqlParameter { DbType = DbType.Int64, ParameterName = "@lastKnownChange" };
            _command.Parameters.Add(_paramLastKnownChange);
        }

        public async Task<IReadOnlyList<DOrganisationUnit>> SelectAsync(long lastKnownChange)
        {
            _paramLastKnownChange.Value = lastKnownChange;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                var result = new List<DOrganisationUnit>();
                while (await reader.ReadAsync())
                {
                    // The direct cast means a NULL data column throws rather than being skipped.
                    result.Add(Deserialize((byte[]) reader.GetValue(0)));
                }

                return result;
            }
        }

        private DOrganisationUnit Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DOrganisationUnit>(stream);
            }
        }
    }
}
