/*
 * Upserts one changeset row into changeset_data. UpdateAsync copies the changeset's identity into
 * a Guid parameter and a protobuf encoding of its Dto into a binary parameter, then runs the
 * prepared insert-or-update. The parameter objects are created once and reused, so each call
 * overwrites the values from the previous call on the shared command.
 */
using Welletec.Pilot.Common;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Npgsql;

namespace Welletec.Pilot.PostgresConnector;

public class ChangesetDataUpdater : DisposableCommandBase
{
    /// <summary>
    /// When the id already exists, the row's data is replaced, so two calls with the same identity
    /// leave one row holding the latest bytes.
    /// </summary>
    private const string COMMAND = "INSERT INTO changeset_data (id, data) VALUES (@id, @data) " +
                                   "ON CONFLICT (id) DO UPDATE SET id = excluded.id, data = excluded.data";

    private readonly NpgsqlParameter _paramId;
    private readonly NpgsqlParameter _paramChangesetData;

    public ChangesetDataUpdater(NpgsqlConnection connection) : base(connection, COMMAND)
    {
        _paramId = new NpgsqlParameter { DbType = DbType.Guid, ParameterName = "@id" };
        _paramChangesetData = new NpgsqlParameter { DbType = DbType.Binary, ParameterName = "@data" };

        _command.Parameters.Add(_paramId);
        _command.Parameters.Add(_paramChangesetData);
    }

    public async Task UpdateAsync(INChangesetData changeset)
    {
        _paramId.Value = changeset.Identity;
        _paramChangesetData.Value = Serialize(changeset);

        await _command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Virtual, so a subclass can supply different bytes; ToArray copies the whole buffer whatever
    /// Position is.
    /// </summary>
    protected virtual byte[] Serialize(INChangesetData changeset)
    {
        using var ms = new MemoryStream();
        ProtoSerializer.Serialize(ms, changeset.Dto);
        ms.Position = 0;
        return ms.ToArray();
    }
}
