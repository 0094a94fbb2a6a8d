/*
 * Describes how to reach one database: connection strings, index and snapshot paths, Postgres and
 * cluster flags, Redis settings, and optional request-size and write-lock timeout limits.
 */
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server.Core
{
    public interface IDatabaseConnectionData
    { 
        string ConnectionData { get; }
        string ConnectionString { get; }
        string IndexPath { get; }
        string MessageIndexPath { get; }
        string RootIndexPath { get; }
        bool IsClustered { get; }
        bool IsPostgres { get; }
        string SnapshotPath { get; }
        RedisConfig RedisConfig { get; }
        string DatabaseName { get; }
        long? MaxDatabaseRequestSize { get; }
        int? WriteLockTimeoutSeconds { get; }
    }
}
