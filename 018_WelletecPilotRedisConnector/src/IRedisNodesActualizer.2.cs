/*
 * Refreshes the alive node and cleans expired nodes asynchronously, and exposes a licence
 * expiration time.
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
