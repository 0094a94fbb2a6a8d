/*
 * Stores organisation units in [organisationunits] under their integer Id, with the Dto serialized
 * to a protobuf blob. REPLACE overwrites a row that clashes on a unique key instead of failing.
 * The interface method hands its unit to Update and finishes synchronously.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Transport;

namespace Welletec.Pilot.LocalStorage
{
    class OrganisationUnitUpdater : IOrgUnitUpdater, IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteParameter _paramData;

        public OrganisationUnitUpdater(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "REPLACE INTO [organisationunits] (id, data) VALUES (?, ?)"
            };
            _paramId = new SQLiteParameter { DbType = DbType.Int32 };
            _paramData = new SQLiteParameter { DbType = DbType.Binary };

            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
        }
        public void Update(INOrganisationUnit organisationUnit)
        {
            _paramId.Value = organisationUnit.Id;
            using (var stream = new MemoryStream())
            {
                ProtoSerializer.Serialize(stream, organisationUnit.Dto);
                stream.Position = 0;
                _paramData.Value = stream.ToArray();
            }
            // The statement runs only once both the id and the blob are bound, so if serialization
            // throws, the existing row is left as it was.
            _command.ExecuteNonQuery();
        }

        /// <summary>
        /// All the work is done before returning, so the returned task is already complete. Any
        /// exception is thrown directly to the caller rather than stored in the task.
        /// </summary>
        Task IOrgUnitUpdater.UpdateAsync(DOrganisationUnit organisationUnit)
        {
            Update(organisationUnit);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
