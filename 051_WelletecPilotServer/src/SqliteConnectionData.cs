/*
 * Describes a SQLite database by its file path, from which the connection string, search index
 * paths and snapshot folder are derived; it reports itself as neither clustered nor PostgreSQL.
 */
using System;
using System.Data.Common;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{

    public class SqliteConnectionData : IDatabaseConnectionData
    {
        public SqliteConnectionData(string filePath, string dbName = null)
        {
            // GetFullPath normalises the path and throws for null or empty input, so an
            // ArgumentException can come from it as well as from this check.
            if (!ValidatePath(filePath))
                throw new ArgumentException("Sqlite file path " + filePath + " is invalid");
            // Without a name, the file name without its extension is used, so data/main.dbp gives
            // main.
            if (dbName == null)
                dbName = System.IO.Path.GetFileNameWithoutExtension(filePath);

            ConnectionData = filePath;
            RedisConfig = new RedisConfig();
            DatabaseName = dbName;

        }

        public string ConnectionData { get; }
        public string ConnectionString => GetConnectionString(ConnectionData, false);
        public string IndexPath => SearchIndexMapper.MapToStorageFile(ConnectionData);
        public string MessageIndexPath => SearchIndexMapper.MapToStorageMessageFile(ConnectionData);
        public bool IsClustered => false;
        public bool IsPostgres => false;
        /// <summary>
        /// The snapshot folder sits beside the database file.
        /// </summary>
        public string SnapshotPath => System.IO.Path.Combine(System.IO.Path.GetDirectoryName(ConnectionData), "snapshot");

        public RedisConfig RedisConfig { get; set; }
        public string DatabaseName { get; }

        public long? MaxDatabaseRequestSize { get; }

        public int? WriteLockTimeoutSeconds { get; set; }
        public string RootIndexPath => string.Empty;

        private string GetConnectionString(string filePath, bool withUpdate)
        {
            var builder = DatabaseSettings.GetConnectionStringBuilder(filePath);
            // ConnectionString always passes withUpdate false, so FailIfMissing makes opening fail
            // when the file is absent. Foreign key enforcement is then appended to the string.
            if (!withUpdate)
                builder.FailIfMissing = true;
            return builder.ConnectionString + ";Foreign Keys=True;";
        }

        private static bool ValidatePath(string val)
        {
            var fullPath = System.IO.Path.GetFullPath(val);
            return !string.IsNullOrEmpty(fullPath);
        }
    }
}
