/*
 * Returns the organisation units whose stored last_change is greater than a caller-given value,
 * decoded from their protobuf data column. The query runs through the connection pool's
 * ExecuteCommandAsync, and Deserialize turns each row's bytes into a DOrganisationUnit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public class OrganizationUnitByLastChangeSelector : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramLastKnownChange;

        public OrganizationUnitByLastChangeSelector(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            // The comparison is strict: passing 5 returns rows with last_change 6 or higher, but
            // not a row at 5.
            _command = new SQLiteCommand { CommandText = "SELECT data FROM [organisationunits] WHERE last_change > @lastKnownChange" };
            // The parameter is named, so it binds to @lastKnownChange by name rather than by
            // position.
            _paramLastKnownChange = new SQLiteParameter("@lastKnownChange", DbType.Int64);
            _command.Parameters.Add(_paramLastKnownChange);
        }

        public async Task<IReadOnlyList<DOrganisationUnit>> SelectAsync(long lastKnownChange)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                _paramLastKnownChange.Value = lastKnownChange;

                using (var reader = await _command.ExecuteReaderAsync())
                {
                    var result = new List<DOrganisationUnit>();
                    while (await reader.ReadAsync())
                    {
                        // Because of the direct cast, a NULL data column throws
                        // InvalidCastException rather than the SqlNullValueException the finders
                        // raise.
                        result.Add(Deserialize((byte[])reader.GetValue(0)));
                    }
                    return result;
                }
            });
        }

        /// <summary>
        /// Wraps the bytes in a MemoryStream for ProtoSerializer and disposes the stream after
        /// decoding.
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
