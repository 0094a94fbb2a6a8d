/*
 * Describes a SQLite database by its main file path and derives the connection string, search
 * index paths and snapshot folder from it. It is never clustered or Postgres, and it starts with a
 * default RedisConfig.
 */
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    public class SqliteConnectionData : IDatabaseConnectionData
    {
        public SqliteConnectionData(string filePath, string dbName = null)
        {
            if (!ValidatePath(filePath)) throw new ArgumentException($"Sqlite file path {filePath} is invalid");
            // Without a name, the file name minus its extension is used; for example,
            // "C:\data\main.dbp" gives "main".
            dbName ??= Path.GetFileNameWithoutExtension(filePath);
            ConnectionData = filePath;
            RedisConfig = new RedisConfig();
            DatabaseName = dbName;
        }

        public string ConnectionData { get; }
        /// <summary>
        /// FailIfMissing makes opening fail instead of creating a missing file, and foreign key
        /// enforcement is appended to the builder's string.
        /// </summary>
        public string ConnectionString => GetConnectionString(ConnectionData, false);
        public string IndexPath => SearchIndexMapper.MapToStorageFile(ConnectionData);
        public string MessageIndexPath => SearchIndexMapper.MapToStorageMessageFile(ConnectionData);

        public bool IsClustered => false;
        public bool IsPostgres => false;
        /// <summary>
        /// The snapshot folder sits beside the database file.
        /// </summary>
        public string SnapshotPath => Path.Combine(Path.GetDirectoryName(ConnectionData), "snapshot");
        public RedisConfig RedisConfig { get; set; }
        public string DatabaseName { get; }
        public long? MaxDatabaseRequestSize { get; }
        public int? WriteLockTimeoutSeconds { get; set; }
        public string RootIndexPath => String.Empty;

        private string GetConnectionString(string filePath, bool withUpdate)
        {
            var sqlconn = DatabaseSettings.GetConnectionStringBuilder(filePath);

            if (!withUpdate)
                sqlconn.FailIfMissing = true;
            return sqlconn.ToString() + ";Foreign Keys=True;";
        }

        private static bool ValidatePath(string val)
        {
            return !string.IsNullOrEmpty(Path.GetFullPath(val));
        }
    }
}
