/*
 * Stores organisation units in the organisationunits table, one row per id, with the unit
 * serialised by ProtoSerializer into the data blob. The command and its two parameters are built
 * once; each UpdateAsync only overwrites the parameter values and executes, so overlapping calls
 * on one instance would share those values.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts;

[Obsolete("Only for update scripts older than 20250511")]
class OrganizationUnitUpdaterOld : IOrgUnitUpdater
{
    private readonly SQLiteCommand _command;
    private readonly SQLiteParameter _paramId;
    private readonly SQLiteParameter _paramData;

    public OrganizationUnitUpdaterOld(SQLiteConnection connection)
    {
        // In SQLite, REPLACE deletes any row with the same id before inserting, so each call
        // either inserts or overwrites.
        _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [organisationunits] (id, data) VALUES (?, ?)" };
        _paramId = new SQLiteParameter
        {
            DbType = DbType.Int32
        };
        _paramData = new SQLiteParameter
        {
            DbType = DbType.Binary
        };
        // The placeholders are positional, so the parameters must be added in this order: id, then
        // data.
        _command.Parameters.Add(_paramId);
        _command.Parameters.Add(_paramData);
    }

    public async Task UpdateAsync(DOrganisationUnit organisationUnit)
    {
        _paramId.Value = organisationUnit.Id;
        using (var stream = new MemoryStream())
        {
            ProtoSerializer.Serialize(stream, organisationUnit);
            stream.Position = 0;
            _paramData.Value = stream.ToArray();
        }
        await _command.ExecuteNonQueryAsync();
    }

    public void Dispose()
    {
        _command.Dispose();
    }
}
