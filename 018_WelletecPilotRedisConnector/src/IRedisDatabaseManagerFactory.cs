using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LicenseCoreShared;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core.gRPC.Events;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.Server.Core.gRPC.Sessions;
using Welletec.Pilot.Transport;
using StackExchange.Redis;
using RedisConfig = Welletec.Pilot.Common.RedisConfig;

namespace Welletec.Pilot.RedisConnector
{
    /// <summary>
    /// The manager returned by Create is IDisposable through IRedisManagerBase. The database name
    /// is passed as additionalKey.
    /// </summary>
    public interface IRedisDatabaseManagerFactory
    {
        /// <summary>
        /// Creates and returns an instance of database manager
        /// </summary>
        /// <param name="nodeId">Node Id</param>
        /// <param name="config">Redis config</param>
        /// <param name="additionalKey">Name of database</param>
        IRedisDatabaseManager Create(Guid nodeId, RedisConfig config, string additionalKey);
    }
}
