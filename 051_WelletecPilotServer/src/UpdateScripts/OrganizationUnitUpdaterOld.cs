/*
 * Writes organisation units into the organisationunits table, one row per unit, keyed by its id,
 * with the unit serialized into the data blob. The constructor builds one command and its two
 * parameters. Each UpdateAsync call overwrites those shared parameter values and then executes the
 * command, so calls must be awaited one at a time. Dispose releases only the command; the
 * connection passed in stays with the caller.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.UpdateScripts
{
    [Obsolete("Only for update scripts older than 20250511")]
    class OrganizationUnitUpdaterOld : IOrgUnitUpdater, IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramData;

        public OrganizationUnitUpdaterOld(SQLiteConnection connection)
        {
            // REPLACE deletes any row with the same id and inserts the new one, so a repeated id
            // overwrites that row rather than failing.
            _command = new SQLiteCommand(connection)
                       {
                           CommandText =
                               "REPLACE INTO [organisationunits] (id, data) VALUES (?, ?)"
                       };
            _paramId = new SQLiteParameter { DbType = DbType.Int32 };
            _paramData = new SQLiteParameter { DbType = DbType.Binary };
            // The positional ? placeholders bind in the order the parameters are added, so the id
            // must be added before the data.
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
        }

        public async Task UpdateAsync(DOrganisationUnit organisationUnit)
        {
            _paramId.Value = organisationUnit.Id;
            using (var stream = new System.IO.MemoryStream())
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
}
