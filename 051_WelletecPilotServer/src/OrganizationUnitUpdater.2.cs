/*
 * Writes one organisation unit into [organisationunits] on the caller's connection, inserting a
 * new row or replacing the existing one. The unit is protobuf-serialized into the data column. Its
 * Id and LastChange are also stored as plain columns, which the id lookup and the last_change
 * filter query directly.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal class OrganizationUnitUpdater : IOrgUnitUpdater
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramData;
        private readonly SQLiteParameter _paramLastChange;

        public OrganizationUnitUpdater(SQLiteConnection connection)
        {
            // REPLACE deletes any row that would conflict on a unique constraint before inserting.
            // So, if id is the key, writing unit 7 twice leaves one row holding the second
            // version.
            _command = new SQLiteCommand(connection) { CommandText = "REPLACE INTO [organisationunits] (id, data, last_change) VALUES (?, ?, ?)" };
            _paramId = new SQLiteParameter { DbType = DbType.Int32 };
            _paramData = new SQLiteParameter { DbType = DbType.Binary };
            _paramLastChange = new SQLiteParameter { DbType = DbType.Int64 };
            // Parameters are positional, so the add order must stay id, data, last_change to match
            // the VALUES list.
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
                // ToArray copies the serialized bytes out, so the parameter keeps them after the
                // stream is disposed.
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
