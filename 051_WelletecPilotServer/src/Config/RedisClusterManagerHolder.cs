/*
 * Builds one Redis cluster manager for this node from the cluster info provider's Redis settings
 * and tags it with the server version. The holder owns that manager and disposes it along with
 * itself.
 */
using Welletec.Pilot.RedisConnector;
using System;

namespace Welletec.Pilot.Server.Config
{
    public class RedisClusterManagerHolder : IRedisClusterManagerHolder
    {
        public RedisClusterManagerHolder(IClusterInfoProvider clusterInfoProvider, string pipeName, IRedisConnectionListener redisConnectionListener, Guid nodeId)
        {
            RedisClusterManager = RedisManagerFactory.GetClusterManager(nodeId, clusterInfoProvider.RedisConfig, RedisLogger.GetLogger(), redisConnectionListener, pipeName);
            RedisClusterManager.SetServerVersion(clusterInfoProvider.ServerVersion);
        }

        public IRedisClusterManager RedisClusterManager { get; }
        public void Dispose()
        {
            RedisClusterManager?.Dispose();
        }
    }
}
