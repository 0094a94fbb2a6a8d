/*
 * Looks up one changeset by its identity GUID and rebuilds it from the protobuf blob in the data
 * column. The constructor binds a single reusable uuid parameter to the command supplied by the
 * base class. Each FindAsync call sets that parameter's value, runs the query and deserializes the
 * first row, so calls on one instance should not overlap.
 */
using Welletec.Pilot.Common;
using Npgsql;
using System;
using NpgsqlTypes;
using System.IO;
using System.Data;
using Welletec.Pilot.DataClasses;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector
{
    public class ChangesetFinder : DisposableCommandBase
    {
        private const string COMMAND = "SELECT data, id FROM changesets WHERE identity = @identity";       
        private readonly NpgsqlParameter _paramIdentity;

        public ChangesetFinder(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramIdentity = new NpgsqlParameter() { NpgsqlDbType = NpgsqlDbType.Uuid, ParameterName = "@identity" };
            _command.Parameters.Add(_paramIdentity);
        }

        /// <summary>
        /// Returns null when no row has that identity; if several rows matched, only the first row
        /// read is used.
        /// </summary>
        public async Task<DChangeset> FindAsync(Guid identity)
        {
            _paramIdentity.Value = identity;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                if (await reader.ReadAsync())
                {
                    // The id is given by the database after the blob is written, so it comes from
                    // its column.
                    var changeset = Deserialize((byte[])reader.GetValue(0));
                    changeset.Id = reader.GetInt64(1);
                    return changeset;
                }
                return null;
            }
        }

        private DChangeset Deserialize(byte[] bytes)
        {
            using (var memoryStream = new MemoryStream(bytes))
            {
                return ProtoSerializer.Deserialize<DChangeset>(memoryStream);
            }
        }
    }
}
