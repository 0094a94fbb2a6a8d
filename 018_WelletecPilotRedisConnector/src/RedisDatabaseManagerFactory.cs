/*
 * Creates Redis database managers by delegating to RedisManagerFactory.GetDatabaseManager,
 * supplying the logger from RedisLogger.GetLogger() alongside the caller's node id, config and
 * key.
 */
using System;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.RedisConnector
{
    public class RedisDatabaseManagerFactory : IRedisDatabaseManagerFactory
    {
        public IRedisDatabaseManager Create(Guid nodeId, RedisConfig config, string additionalKey)
        {
            return RedisManagerFactory.GetDatabaseManager(nodeId, config, RedisLogger.GetLogger(), additionalKey);
        }
    }
}
