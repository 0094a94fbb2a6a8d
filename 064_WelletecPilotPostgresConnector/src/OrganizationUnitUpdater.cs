/*
 * Upserts one organisation unit into organisationunits. The unit is protobuf-serialized whole and
 * stored with its integer id and last_change through one reusable command. The class also
 * implements IOrgUnitUpdater.
 */
using Welletec.Pilot.Common;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector
{
    public class OrganizationUnitUpdater : DisposableCommandBase, IOrgUnitUpdater
    {
        /// <summary>
        /// On conflict, both data and last_change are replaced unconditionally. No expected
        /// last_change is compared, so the last writer wins.
        /// </summary>
        private const string COMMAND =
            "INSERT INTO organisationunits (id, data, last_change) VALUES (@id, @data, @last_change)" +
            " ON CONFLICT (id) DO UPDATE SET data = excluded.data, last_change = excluded.last_change";
        

        private readonly NpgsqlParameter _paramId;
        private readonly NpgsqlParameter _paramData;
        private readonly NpgsqlParameter _paramLastChange;

        public OrganizationUnitUpdater(NpgsqlConnection connection)
            : base(connection, COMMAND)
        {
            _paramId = new NpgsqlParameter {DbType = DbType.Int32, ParameterName = "@id"};
            _paramData = new NpgsqlParameter {DbType = DbType.Binary, ParameterName = "@data"};
            _paramLastChange = new NpgsqlParameter {DbType = DbType.Int64, ParameterName = "@last_change"};
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramLastChange);
        }

        public async Task UpdateAsync(DOrganisationUnit organisationUnit)
        {
            _paramId.Value = organisationUnit.Id;
            _paramLastChange.Value = organisationUnit.LastChange;
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, organisationUnit);
                stream.Position = 0;
                _paramData.Value = stream.ToArray();
            }

            // The row count is not checked, since the upsert writes either a new row or a replaced
            // one.
            await _command.ExecuteNonQueryAsync();
        }
    }
}
