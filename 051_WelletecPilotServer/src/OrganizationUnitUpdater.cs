/*
 * Writes one organisation unit into the organisationunits table. It stores the unit's id, its
 * last_change stamp and the whole object serialised by ProtoSerializer. The command is tied to the
 * SQLiteConnection passed in and uses REPLACE. If a row already conflicts with the new one on a
 * unique key, SQLite removes that row before inserting, so saving again overwrites instead of
 * failing.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    class OrganizationUnitUpdater : IOrgUnitUpdater, IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramData;
        private readonly SQLiteParameter _paramLastChange;

        public OrganizationUnitUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [organisationunits] (id, data, last_change) VALUES (?, ?, ?)" };
            _paramId = new SQLiteParameter { DbType = System.Data.DbType.Int32 };
            _paramData = new SQLiteParameter { DbType = System.Data.DbType.Binary };
            _paramLastChange = new SQLiteParameter { DbType = System.Data.DbType.Int64 };
            // The three ? placeholders bind by position, so these Add calls must keep the id,
            // data, last_change order of the column list.
            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
            _command.Parameters.Add(_paramLastChange);
        }

        public async Task UpdateAsync(DOrganisationUnit organisationUnit)
        {
            _paramId.Value = organisationUnit.Id;
            // last_change has its own column so that OrganizationUnitByLastChangeSelector can
            // filter on it without deserialising any blob.
            _paramLastChange.Value = organisationUnit.LastChange;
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
}
