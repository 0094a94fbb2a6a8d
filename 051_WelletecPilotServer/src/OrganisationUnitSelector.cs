/*
 * Reads every row of the organisationunits table and decodes each protobuf data column into a
 * list, in whatever order SQLite returns the rows. The query is built once in the constructor and
 * can be rerun until Dispose.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    internal class OrganisationUnitSelector : System.IDisposable
    {
        private readonly SQLiteCommand _command;

        public OrganisationUnitSelector(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) { CommandText = "SELECT data FROM [organisationunits]" };
        }

        public IReadOnlyList<DOrganisationUnit> Select()
        {
            using (var reader = _command.ExecuteReader())
            {
                // An empty table yields an empty list, not null.
                var result = new List<DOrganisationUnit>();
                while (reader.Read())
                {
                    result.Add(Deserialize(reader.GetValue(0) as byte[]));
                }

                return result;
            }
        }

        /// <summary>
        /// Each row gets its own stream over its own bytes, so nothing read from one row carries
        /// into the next.
        /// </summary>
        private DOrganisationUnit Deserialize(byte[] bytes)
        {
            using (var stream = new System.IO.MemoryStream(bytes))
            {
                return ProtoBuf.Serializer.Deserialize<DOrganisationUnit>(stream);
            }
        }

        public void Dispose()
        {
            _command.Dispose();
        }
    }
}
