/*
 * Contract to refresh the alive node, remove expired nodes and expose a license expiration span.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.RedisConnector
{
    public interface IRedisNodesActualizer
    {
        Task RefreshAliveNodeAsync();
        Task CleanExpiredNodesAsync();
        TimeSpan LicenseExpirationTime { get; }
    }
}
