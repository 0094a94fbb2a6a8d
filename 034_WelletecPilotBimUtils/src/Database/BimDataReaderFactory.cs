/*
 * Picks a reader adapter for a model part database from its stored version. A stored version of 0
 * is checked again by looking up an 'attributes' table in sqlite_master, and if that table exists
 * the database is treated as version 1. Version 0 maps to the V0 adapter and versions 1 and 2 map
 * to the V1 adapter. Any other version returns null, while readerVersion still reports that
 * version.
 */
using System.Data.SQLite;
using Welletec.Pilot.BimUtils.Database.BimReaders;

namespace Welletec.Pilot.BimUtils.Database
{
    class BimDataReaderFactory : IBimDatabaseAdapterFactory
    {
        public IBimDatabaseReaderAdapter GetReader(SQLiteConnection connection, long version, IModelPartInfo modelPart, out long readerVersion)
        {
            if (version == 0)
            {
                using (var commandCheck = connection.CreateCommand())
                {
                    commandCheck.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name = 'attributes'";
                    if (CheckDatabase(commandCheck))
                        version = 1;
                }
            }

            readerVersion = version;
            switch (version)
            {
                case 0:
                    return new BimDatabaseReaderAdapterV0(connection, modelPart);
                case 1:
                case 2:
                    return new BimDatabaseReaderAdapterV1(connection, modelPart);
            }

            return null;
        }
        
        private bool CheckDatabase(SQLiteCommand command)
        {
            using (var reader = command.ExecuteReader())
            {
                if (reader.Read())
                {
                    reader.GetString(0);
                    // Returns true only when the query returned a row and its name is neither NULL
                    // nor empty.
                    return !reader.IsDBNull(0) && !string.IsNullOrEmpty(reader.GetString(0));
                }
            }
            return false;
        }
    }
}
