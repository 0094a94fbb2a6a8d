/*
 * Declares get-only members for connection data, index and snapshot paths, a clustering flag and
 * Redis settings.
 */
namespace Welletec.Pilot.Server.Core
{
    using Welletec.Pilot.Common;

    public interface IDatabasePathConfig
    {
        string ConnectionData { get; }
        string ConnectionString { get; }
        string IndexPath { get; }
        bool IsClustered { get; }
        string SnapshotPath { get; }
        RedisConfig RedisConfig { get; }
    }
}
