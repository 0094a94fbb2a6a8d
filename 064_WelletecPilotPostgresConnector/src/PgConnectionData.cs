/*
 * Connection data for a PostgreSQL-backed server. It holds the PgConnectionString with its
 * encrypted password, index and snapshot paths, and optional Redis and request-size settings.
 * ConnectionString decrypts the password through ConnectionSettings on every read.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.PostgresConnector
{
    public class PgConnectionData : IDatabaseConnectionData
    {
        /// <summary>
        /// Gets full connection string with decrypted password
        /// </summary>
        public string ConnectionString => ConnectionSettings.GetConnectionString(PgConnectionString);

        /// <summary>
        /// Gets partial connection string with encrypted password
        /// </summary>
        public string ConnectionData => PgConnectionString.ConnectionString;

        public PgConnectionString PgConnectionString { get; set; }
        public string IndexPath { get; set; }
        public string MessageIndexPath { get; set; }
        public string RootIndexPath { get; set; }
        /// <summary>
        /// Clustering follows from Redis alone: any non-null RedisConfig makes this true.
        /// </summary>
        public bool IsClustered => RedisConfig != null;
        /// <summary>
        /// Fixed at true for this type.
        /// </summary>
        public bool IsPostgres => true;
        public string SnapshotPath { get; set; }
        public RedisConfig RedisConfig { get; set; }
        public string DatabaseName { get; set; }
        public long? MaxDatabaseRequestSize { get; set; }
        public int? WriteLockTimeoutSeconds { get; set; }
    }
}
