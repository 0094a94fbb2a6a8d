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
    /// <summary>
    /// Looks a changeset up by its identity guid; if several share one, whichever row comes first
    /// is returned.
    /// </summary>
    public class ChangesetFinder : DisposableCommandBase
    {
        private const string COMMAND = "SELECT data FROM changesets WHERE identity = @identity";       
        private readonly NpgsqlParameter _paramIdentity;

        public ChangesetFinder(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _paramIdentity = new NpgsqlParameter() { NpgsqlDbType = NpgsqlDbType.Uuid, ParameterName = "@identity" };
            _command.Parameters.Add(_paramIdentity);
        }

        public async Task<DChangeset> FindAsync(Guid identity)
        {
            _paramIdentity.Value = identity;
            using (var reader = await _command.ExecuteReaderAsync())
            {
                if (await reader.ReadAsync())
                {
                    // Unlike ChangesetSelector, Id and Identity are not refreshed from columns, so
                    // only the values inside the blob are returned.
                    return Deserialize((byte[])reader.GetValue(0));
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
