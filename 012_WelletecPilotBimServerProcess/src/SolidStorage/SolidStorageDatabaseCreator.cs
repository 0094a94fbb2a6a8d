/*
 * Creates or upgrades a solids SQLite database file. A file without a schema first gets the solids
 * and properties tables. Every database then passes through UpdateDatabase, which runs chained
 * update scripts keyed by the version they start from.
 */
using System.Collections.Generic;
using System.Globalization;
using Welletec.Pilot.BimServer.Process.SolidStorage.UpdateScripts;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.BimUtils.Database;
using System.Data.SQLite;

namespace Welletec.Pilot.BimServer.Process.SolidStorage
{
    internal class SolidStorageDatabaseCreator: DatabaseCreatorBase
    {
        public void CreateSolidsDatabase(string filename)
        {
            using (var connection = new DatabaseConnector().ConnectReadWrite(filename))
            {
                if (!HasSchema(connection))
                {
                    ApplySchema(CreateSolidsDatabaseScript, connection);
                }
                UpdateDatabase(connection, GetUpdateSchema());
            }
        }

        /// <summary>
        /// solids is keyed by object_id without a rowid and indexed by object_type; properties
        /// holds plain text key and value pairs read and written by PropertySelector and
        /// PropertyUpdater.
        /// </summary>
        private string CreateSolidsDatabaseScript => @"
            CREATE TABLE [solids] (
                [object_id] TEXT,
                [object_type] INTEGER,
                [data] BLOB,
                [dimensions] BLOB,
                PRIMARY KEY (object_id)
            ) WITHOUT ROWID;

             CREATE INDEX [1] ON [solids]([object_type]);

            CREATE TABLE [properties] (
                [property] TEXT,
                [value] TEXT
            );
            ";

        private void UpdateDatabase(SQLiteConnection connection, Dictionary<long, DatabaseUpdateScript> updateSchema)
        {
            long databaseVersion = GetDatabaseVersion(connection);

            // All scripts share one transaction; an exception is logged as fatal and rethrown, so
            // Commit is skipped.
            using (var transaction = connection.BeginTransaction())
            {
                while (updateSchema.ContainsKey(databaseVersion))
                {
                    Logger.Info($"Запущен скрипт обновления базы {connection.DataSource} до версии {databaseVersion.ToString(CultureInfo.InvariantCulture)}");

                    try
                    {
                        var script = updateSchema[databaseVersion];
                        script.UpdateSolidStorage(connection);
                        script.UpdatePragma(connection);

                        databaseVersion = GetDatabaseVersion(connection);

                        Logger.Info($"База {connection.DataSource} успешно обновлена до версии {databaseVersion.ToString(CultureInfo.InvariantCulture)}");
                    }
                    catch (Exception ex)
                    {
                        Logger.Fatal($"При обновлении базы {connection.DataSource} до версии {databaseVersion.ToString(CultureInfo.InvariantCulture)} произошла ошибка.", ex);
                        throw;
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Keys are the version a script starts from, so a new script is keyed by the previous
        /// script's target version.
        /// </summary>
        internal static Dictionary<long, DatabaseUpdateScript> GetUpdateSchema()
        {
            return new Dictionary<long, DatabaseUpdateScript>
            {
                { 0L, new SST20211005() },
            };
        }
    }
}
