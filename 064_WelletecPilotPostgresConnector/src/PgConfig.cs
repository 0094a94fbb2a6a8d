/*
 * Holds the Postgres connection settings, index and snapshot paths, and the Redis settings behind
 * IDatabaseConnectionData. Both connection strings are read from PgConnectionString on each
 * access, so it must be set first.
 */
using System.Security.Cryptography;

using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.PostgresConnector
{
    public class PgConfig : IDatabaseConnectionData
    {
        public string ConnectionString
        {
            // Built anew on every read, so later changes to PgConnectionString show up here.
            get { return ConnectionSettings.GetConnectionString(PgConnectionString); }
        }

        public string ConnectionData
        {
            // Throws NullReferenceException while PgConnectionString is null.
            get { return PgConnectionString.ConnectionString; }
        }

        public PgConnectionString PgConnectionString { get; set; }

        public string IndexPath { get; set; }
        public string MessageIndexPath { get; set; }
        public string RootIndexPath { get; set; }
        /// <summary>
        /// Fixed to true and has no setter.
        /// </summary>
        public bool IsClustered { get { return true; } }
        public string SnapshotPath { get; set; }
        public RedisConfig RedisConfig { get; set; }
        public bool IsPostgres => true;
        public string DatabaseName { get; set; }
        public long? MaxDatabaseRequestSize { get; set; }
        public int? WriteLockTimeoutSeconds { get; set; }
    }
}
