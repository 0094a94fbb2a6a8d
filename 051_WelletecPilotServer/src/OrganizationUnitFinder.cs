/*
 * Looks up one organisation unit by integer id and decodes its protobuf data, returning null when
 * no row has that id. The id is bound inside the connection pool's callback, and only the first
 * row the reader yields is used.
 */
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal class OrganizationUnitFinder : IDisposable
    {
        private readonly IConnectionPool _connectionPool;
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public OrganizationUnitFinder(IConnectionPool connectionPool)
        {
            _connectionPool = connectionPool;
            _command = new SQLiteCommand { CommandText = "SELECT data FROM [organisationunits] WHERE id = ?" };
            _paramId = new SQLiteParameter { DbType = DbType.Int32 };
            _command.Parameters.Add(_paramId);
        }

        public async Task<DOrganisationUnit> FindAsync(int id)
        {
            return await _connectionPool.ExecuteCommandAsync(_command, async () =>
            {
                _paramId.Value = id;
                using (var reader = await _command.ExecuteReaderAsync())
                {
                    // A missing id is not an error; the caller simply receives null.
                    if (!await reader.ReadAsync())
                        return null;
                    
                    // A row that exists but holds NULL data is not mapped to null; it throws
                    // SqlNullValueException.
                    var value = reader.GetValue(0) as byte[];
                    if (value == null)
                        throw new SqlNullValueException();

                    using (var stream = new MemoryStream(value))
                    {
                        // Returning inside both using blocks disposes the stream and the reader
                        // before the result leaves the callback.
                        return ProtoSerializer.Deserialize<DOrganisationUnit>(stream);
                    }
                }
            });
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
