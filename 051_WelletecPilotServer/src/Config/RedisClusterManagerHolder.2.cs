/*
 * Creates a Redis cluster manager from the cluster info provider's Redis settings, the given pipe
 * name, listener and node id, stamps it with the server version, and disposes it when the holder
 * is disposed.
 */
using System;
using Welletec.Pilot.RedisConnector;

namespace Welletec.Pilot.Server.Config
{
    public class RedisClusterManagerHolder : IRedisClusterManagerHolder, IDisposable
    {
        public IRedisClusterManager RedisClusterManager { get; }

        public RedisClusterManagerHolder(IClusterInfoProvider clusterInfoProvider, string pipeName, IRedisConnectionListener redisConnectionListener, Guid nodeId)
        {
            RedisClusterManager = RedisManagerFactory.GetClusterManager(nodeId, clusterInfoProvider.RedisConfig, RedisLogger.GetLogger(), redisConnectionListener, pipeName);
            RedisClusterManager.SetServerVersion(clusterInfoProvider.ServerVersion);
        }

        public void Dispose()
        {
            ((IDisposable)RedisClusterManager)?.Dispose();
        }
    }
}
