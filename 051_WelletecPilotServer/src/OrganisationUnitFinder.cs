/*
 * Loads one organisation unit by integer id from the organisationunits table and decodes its
 * protobuf data column. The command and its single positional parameter are built once, and each
 * Find only resets the parameter value and reruns the query, so one instance serves many lookups
 * until Dispose.
 */
using System.Data;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    class OrganisationUnitFinder : System.IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteParameter _paramId;

        public OrganisationUnitFinder(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection)
            {
                CommandText = "SELECT data FROM [organisationunits] WHERE id = ?"
            };

            _paramId = new SQLiteParameter { DbType = DbType.Int32 };

            _command.Parameters.Add(_paramId);
        }

        public DOrganisationUnit Find(int id)
        {
            _paramId.Value = id;
            using (var reader = _command.ExecuteReader())
            {
                // An id with no matching row returns null instead of throwing.
                if (!reader.Read())
                {
                    return null; 
                }
                
                // A NULL or non-blob data column throws SqlNullValueException rather than handing
                // null to the deserializer.
                var bytes = reader.GetValue(0) as byte[] ?? throw new System.Data.SqlTypes.SqlNullValueException();
                using (var stream = new System.IO.MemoryStream(bytes))
                {
                    return ProtoBuf.Serializer.Deserialize<DOrganisationUnit>(stream);
                }
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
