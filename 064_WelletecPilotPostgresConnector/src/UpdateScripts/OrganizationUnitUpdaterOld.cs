/*
 * Writes one organisation unit into the organisationunits table as an upsert keyed by its id,
 * storing the whole unit serialized by ProtoSerializer in the binary data column. Both parameters
 * are built once and attached to the inherited command. Each UpdateAsync call only overwrites
 * their values before executing, so calls on one instance have to be awaited one after another.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Buffers;
using System.Data;
using System.IO;
using System.Threading.Tasks;

namespace Welletec.Pilot.PostgresConnector.UpdateScripts;

/// <summary>
/// Implementing IOrgUnitUpdater lets this class be handed to shared update logic, as the
/// organisation unit parent-id script does.
/// </summary>
[Obsolete("Only for update scripts older than 20250511")]
public class OrganizationUnitUpdaterOld : DisposableCommandBase, IOrgUnitUpdater
{
    private const string COMMAND = "INSERT INTO organisationunits (id, data) VALUES (@id, @data) ON CONFLICT (id) DO UPDATE SET data = excluded.data";
    private readonly NpgsqlParameter _paramId;
    private readonly NpgsqlParameter _paramData;

    public OrganizationUnitUpdaterOld(NpgsqlConnection connection)
        : base(connection, COMMAND)
    {
        _paramId = new NpgsqlParameter { DbType = DbType.Int32, ParameterName = "@id" };
       _paramData = new NpgsqlParameter { DbType = DbType.Binary, ParameterName = "@data" };
        _command.Parameters.Add(_paramId);
        _command.Parameters.Add(_paramData);
    }

    public async Task UpdateAsync(DOrganisationUnit organisationUnit)
    {
        _paramId.Value = organisationUnit.Id;

        using var stream = new MemoryStream();
        ProtoSerializer.Serialize(stream, organisationUnit);
        stream.Position = 0;
        _paramData.Value = stream.ToArray();

        await _command.ExecuteNonQueryAsync();
   

    }
}
