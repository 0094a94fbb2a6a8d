/*
 * Loads every organisation unit and deserializes the data column of each row; the class implements
 * IOrgUnitsSelector. The query has no filter or order, so the list holds all rows in the order the
 * database returns them, and an empty table yields an empty list.
 */
using Welletec.Pilot.Common;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class OrganizationUnitSelector : DisposableCommandBase, IOrgUnitsSelector
    {
        private const string COMMAND = "SELECT data FROM organisationunits";

        public OrganizationUnitSelector(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
        }

        public async Task<IReadOnlyList<DOrganisationUnit>> SelectAsync()
        {
            using (var reader = await _command.ExecuteReaderAsync())
            {
                var result = new List<DOrganisationUnit>();
                while (await reader.ReadAsync())
                {
                    // A NULL data value fails this cast and aborts the whole read.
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
