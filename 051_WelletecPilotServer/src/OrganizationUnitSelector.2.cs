/*
 * Reads every organisation unit in [organisationunits] and decodes each row's protobuf data
 * column, running the query through the connection pool. It serves as the IOrgUnitsSelector
 * implementation.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public class OrganizationUnitSelector : IOrgUnitsSelector
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;

        public OrganizationUnitSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // There is no WHERE clause, so each call loads and decodes the whole table; an empty
            // table gives an empty list.
            _command = new SQLiteCommand { CommandText = "SELECT data FROM [organisationunits]" };
        }

        public async Task<IReadOnlyList<DOrganisationUnit>> SelectAsync()
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var result = new List<DOrganisationUnit>();
                    while (await reader.ReadAsync())
                    {
                        // A NULL data column fails the byte[] cast with InvalidCastException and
                        // ends the whole call.
                        result.Add(Deserialize((byte[])reader.GetValue(0)));
                    }
                    return result;
                }
            });
        }

        /// <summary>
        /// Each row's bytes get their own MemoryStream, which is disposed after ProtoSerializer
        /// returns.
        /// </summary>
        private DOrganisationUnit Deserialize(byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DOrganisationUnit>(stream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
