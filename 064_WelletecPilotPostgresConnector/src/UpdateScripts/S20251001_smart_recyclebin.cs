/*
 * Runs the 20251001 recycle-bin migration on PostgreSQL by handing table-level readers and writers
 * to the shared S20251001_smart_recycle_bin_base routine as delegates. All six helpers share the
 * one connection and are disposed when UpdateAsync returns. The base routine therefore has to
 * finish with them before its task completes. Changesets are written through the nested
 * ChangesetUpdaterOld, which upserts by numeric id.
 */
using System.IO;
using Welletec.Pilot.Common;
using System.Threading.Tasks;
using Welletec.Pilot.Core.UpdateScripts;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts;

internal class S20251001_smart_recyclebin: DatabaseUpdateScript
{
    public override int PragmaToVersion => 20251001;

    public override async Task UpdateAsync(NpgsqlConnection connection)
    {
        using ObjectSelectorOld objectSelector = new ObjectSelectorOld(connection);
        using MetadataSelector metadataSelector = new MetadataSelector(connection);
        using LastChangesetSelector lastChangesetSelector = new LastChangesetSelector(connection);
        using ObjectUpdaterOld objectUpdater = new ObjectUpdaterOld(connection);
        using MetadataUpdater metadataUpdater = new MetadataUpdater(connection);
        using ChangesetUpdaterOld changesetUpdater = new ChangesetUpdaterOld(connection);
        // The lambdas defer every database call until the base routine invokes them. That routine
        // decides the order in which metadata, objects and changesets are read and written.
        await S20251001_smart_recycle_bin_base.UpdateAsync(() => metadataSelector.SelectAsync(), (id) => objectSelector.SelectAsync(id), () => lastChangesetSelector.SelectIdAsync(), (metadata) => metadataUpdater.UpdateAsync(metadata), (obj) => objectUpdater.UpdateAsync(obj), (changeset) => changesetUpdater.UpdateAsync(changeset));
    }

    public class ChangesetUpdaterOld: DisposableCommandBase
    {
        private readonly NpgsqlConnection _connection;
        /// <summary>
        /// On an existing id, both the identity column and the serialized data are replaced.
        /// </summary>
        private const string COMMAND = "INSERT INTO changesets (id, identity, data) VALUES (@id,@identity,@data) ON CONFLICT (id) DO UPDATE SET data = excluded.data, identity = excluded.identity";

        private readonly NpgsqlParameter _paramId;
        private readonly NpgsqlParameter _paramIdentity;
        private readonly NpgsqlParameter _paramData;

        public ChangesetUpdaterOld(NpgsqlConnection connection) : base(connection, COMMAND)
        {
            _connection = connection;

            _paramId = new NpgsqlParameter { DbType = System.Data.DbType.Int64, ParameterName = "@id" };
            _paramIdentity = new NpgsqlParameter { DbType = System.Data.DbType.Guid, ParameterName = "@identity" };
            _paramData = new NpgsqlParameter { DbType = System.Data.DbType.Binary, ParameterName = "@data" };            

            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramIdentity);
            _command.Parameters.Add(_paramData);
        }

        public async Task UpdateAsync(DChangeset changeset)
        {
            _paramId.Value = changeset.Id;
            _paramIdentity.Value = changeset.Identity;
            using var stream = new MemoryStream();
            // Unlike ObjectUpdaterOld, the whole DChangeset is serialized here rather than a Dto
            // member.
            ProtoSerializer.Serialize(stream, changeset);
            stream.Position = 0;
            _paramData.Value = stream.ToArray(); ;

            await _command.ExecuteNonQueryAsync();
        }
    }
}
