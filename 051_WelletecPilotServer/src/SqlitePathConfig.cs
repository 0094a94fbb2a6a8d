/*
 * Describes a SQLite database given by its file path, from which the connection string, search
 * index location and snapshot folder are derived, and reports clustering as off.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.Server.Core;
using System.Data.Common;
using System.IO;

namespace Welletec.Pilot.Server
{
    public class SqlitePathConfig : IDatabasePathConfig
    {
        public SqlitePathConfig(string filePath)
        {
            ConnectionData = filePath;
            RedisConfig = new RedisConfig();
        }
        public string ConnectionData { get; }
        public string ConnectionString => GetConnectionString(ConnectionData, false);
        public string IndexPath => SearchIndexMapper.MapToStorageFile(ConnectionData);
        public bool IsClustered => false;
        /// <summary>
        /// Example: a path of /data/base.db gives /data/snapshot.
        /// </summary>
        public string SnapshotPath => Path.Combine(Path.GetDirectoryName(ConnectionData), "snapshot");
        public RedisConfig RedisConfig { get; set; }

        private string GetConnectionString(string filePath, bool withUpdate)
        {
            var connectionStringBuilder = DatabaseSettings.GetConnectionStringBuilder(filePath);
            if (!withUpdate)
            {
                // Opening then fails when the database file does not exist instead of creating an
                // empty one, and foreign key enforcement is appended to the string below.
                connectionStringBuilder.FailIfMissing = true;
            }
            return $"{connectionStringBuilder.ConnectionString};Foreign Keys=True;";
        }

    }
}
