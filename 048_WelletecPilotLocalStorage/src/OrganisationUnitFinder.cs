/*
 * Looks up one organisation unit by integer id in a SQLite table and rebuilds it from a protobuf
 * blob. The command and its parameter are built once against the given connection and reused by
 * every Find, which only changes the parameter value.
 */
using System;
using System.Data.SQLite;
using System.IO;
using Welletec.Pilot.Core;
using ProtoBuf;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.LocalStorage
{
    internal class OrganisationUnitFinder : IDisposable
    {
        private readonly SQLiteParameter _paramId;
        private readonly SQLiteCommand _command;

        public OrganisationUnitFinder(SQLiteConnection connection)
        {
            _command = new SQLiteCommand(connection) {CommandText = @"SELECT data FROM [organisationunits] WHERE id = ?"};
            _paramId = new SQLiteParameter() {DbType = System.Data.DbType.Int32};
            _command.Parameters.Add(_paramId);
        }

        public DOrganisationUnit Find(int id)
        {
            _paramId.Value = id;
            using (SQLiteDataReader reader = _command.ExecuteReader())
            {
                // If no row matches the id, the result is null rather than an exception.
                if (!reader.Read())
                    return null;

                // A NULL or non-blob data column fails the `as` cast and is reported as
                // SqlNullValueException.
                byte[] buff = reader.GetValue(0) as byte[];
                if (buff == null)
                    throw new System.Data.SqlTypes.SqlNullValueException();

                using (MemoryStream ms = new MemoryStream(buff))
                {
                    return Serializer.Deserialize<DOrganisationUnit>(ms);
                }
            }
        }

        public void Dispose()
        {
            // Only the command is disposed here; the connection stays with the caller.
            _command.Dispose();
        }
    }
}
