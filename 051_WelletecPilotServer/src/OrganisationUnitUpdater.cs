/*
 * Writes an organisation unit to the organisationunits table as its Id plus a protobuf-encoded
 * blob. The command and both positional parameters are built once, and each Update rebinds them
 * and reruns the statement. With REPLACE INTO, a row that clashes on a unique key is removed
 * before the new one is inserted, so Update inserts or overwrites.
 */
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    class OrganisationUnitUpdater : System.IDisposable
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

            _paramId = new SQLiteParameter {DbType = DbType.Int32};
            _paramData = new SQLiteParameter {DbType = DbType.Binary};

            _command.Parameters.Add(_paramId);
            _command.Parameters.Add(_paramData);
        }

        public void Update(DOrganisationUnit organisationUnit)
        {
            // Bound as Int32, the same type the finder uses for its id lookup.
            _paramId.Value = organisationUnit.Id;
            using (var memoryStream = new System.IO.MemoryStream())
            {
                ProtoBuf.Serializer.Serialize(memoryStream, organisationUnit);
                memoryStream.Position = 0;
                _paramData.Value = memoryStream.ToArray();
            }
            // Runs after the stream is disposed; ToArray already made a full copy of the bytes.
            _command.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
