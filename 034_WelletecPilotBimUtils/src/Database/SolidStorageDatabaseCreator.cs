/*
 * Creates or opens a solids storage file and applies its schema when the file has no tables. New
 * files are stamped with SOLID_DATABASE_VERSION, then the version check and update loop run. The
 * connection is closed before returning. The result is a message, not a connection: empty on
 * success, or text when the stored version is older than SOLID_DATABASE_VERSION. GetUpdateSchema
 * returns an empty dictionary, so the loop finds no step and only the version check has any
 * effect.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;

namespace Welletec.Pilot.BimUtils.Database
{
    internal class SolidStorageDatabaseCreator : DatabaseCreatorBase
    {
        public const int SOLID_DATABASE_VERSION = 20231018;

        public string CreateSolidsDatabase(string filename, bool isNewFile = true)
        {
            using (var storageConnection = new DatabaseConnector().ConnectReadWrite(filename))
            {
                if (!HasSchema(storageConnection))
                {
                    ApplySchema(CreateSolidsDatabaseScript, storageConnection);
                }

                if (isNewFile)
                {
                    // Stamping happens before the check, so a new file always passes it.
                    SetDatabaseVersion(storageConnection, SOLID_DATABASE_VERSION);                    
                }

                return UpdateDatabase(storageConnection, GetUpdateSchema());
            }
        }

        /// <summary>
        /// Each solid is stored once per representation_id. nodes link a node_id to a
        /// representation through rows keyed by (id, node_id), with indexes for lookups by node or
        /// by representation.
        /// </summary>
        private string CreateSolidsDatabaseScript => @"
            CREATE TABLE [solids] (
                [representation_id] GUID,
                [data] BLOB,
                PRIMARY KEY (representation_id)
            ) WITHOUT ROWID;

            CREATE TABLE [settings] (
                [name] TEXT,
                [value] TEXT,
                PRIMARY KEY (name)
            ) WITHOUT ROWID;

            CREATE TABLE [nodes] (
              [id] GUID, 
              [node_id] GUID, 
              [representation_id] GUID,
              [ifc_type] INTEGER,
              [bounds] BLOB,
              [transform] BLOB,
              [polygonal] BOOLEAN,
              PRIMARY KEY (id, node_id)
            ) WITHOUT ROWID;

            CREATE INDEX [1] ON [nodes]([node_id]);
            CREATE INDEX [2] ON [nodes]([representation_id]);
            ";

        private string UpdateDatabase(SQLiteConnection connection, Dictionary<long, DatabaseUpdateScript> updateSchema)
        {
            var currentDatabaseVersion = GetDatabaseVersion(connection);
            // For example, an existing file opened with isNewFile false whose user_version is
            // still 0 gets this message and no update is run.
            if (currentDatabaseVersion < SOLID_DATABASE_VERSION)
            {
                return "sldbm Database have wrong version, try to rebuild";
            }

            using (var transaction = connection.BeginTransaction())
            {
                while (updateSchema.ContainsKey(currentDatabaseVersion))
                {
                    Logger.Info("Запущен скрипт обновления базы " + connection.DataSource + " до версии " + currentDatabaseVersion.ToString(CultureInfo.InvariantCulture));
                    try
                    {
                        var updateScript = updateSchema[currentDatabaseVersion];
                        updateScript.UpdateSolidStorage(connection);
                        updateScript.UpdatePragma(connection);
                        currentDatabaseVersion = GetDatabaseVersion(connection);
                        Logger.Info("База " + connection.DataSource + " успешно обновлена до версии " + currentDatabaseVersion.ToString(CultureInfo.InvariantCulture));
                    }
                    catch (System.Exception e)
                    {
                        Logger.Fatal("При обновлении базы " + connection.DataSource + " до версии " + currentDatabaseVersion.ToString(CultureInfo.InvariantCulture) + " произошла ошибка.", e);
                        throw;
                    }
                }

                transaction.Commit();
            }

            return string.Empty;
        }

        internal static Dictionary<long, DatabaseUpdateScript> GetUpdateSchema()
        {
            return new Dictionary<long, DatabaseUpdateScript>();
        }
    }
}
