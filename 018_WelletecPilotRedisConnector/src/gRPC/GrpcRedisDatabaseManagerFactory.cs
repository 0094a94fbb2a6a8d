/*
 * Creates a fresh, uncached database manager on each Create call; all of them take their
 * connection from one shared multiplexer holder.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Server.Core.gRPC;

namespace Welletec.Pilot.RedisConnector.gRPC
{
    public class GrpcRedisDatabaseManagerFactory : IRedisDatabaseManagerFactory
    {
        private readonly IRedisConnectionMultiplexerHolder _multiplexerHolder;
        private readonly IRedisLogger _logger;

        public GrpcRedisDatabaseManagerFactory(IRedisConnectionMultiplexerHolder multiplexerHolder, IRedisLogger logger)
        {
            _multiplexerHolder = multiplexerHolder;
            _logger = logger;
        }

        public IRedisDatabaseManager Create(Guid nodeId, RedisConfig config, string additionalKey)
        {
            // The getter reads the holder's Multiplexer each time it is called, so the value
            // current at that moment is used.
            var manager = new SharedMultiplexerRedisDatabaseManager(
                config,
                () => { return _multiplexerHolder.Multiplexer; },
                _logger,
                nodeId
            );
            
            try
            {
                manager.Initialize();
            }
            catch
            {
                // A manager whose Initialize throws is disposed before the exception is rethrown.
                manager.Dispose();
                throw;
            }

            return manager;
        }

        /// <summary>
        /// Disposal unsubscribes this manager's channels but leaves the shared multiplexer open,
        /// because base disposal only drops its references.
        /// </summary>
        private sealed class SharedMultiplexerRedisDatabaseManager : RedisDatabaseManager
        {
            private bool _disposed;

            public SharedMultiplexerRedisDatabaseManager(
                RedisConfig config,
                Func<global::StackExchange.Redis.IConnectionMultiplexer> getMultiplexer,
                IRedisLogger logger,
                Guid nodeId)
                : base(config, getMultiplexer, logger, nodeId)
            {}

            public override void Dispose()
            {
                // Repeated Dispose calls after the first are ignored.
                if (_disposed)
                    return;
                
                _disposed = true;
                
                try
                {
                    // A null subscriber means the connection was never set up, so there are no
                    // channels to unsubscribe; base.Dispose runs either way.
                    if (_subscriber != null)
                        UnsubscribeChannels();
                }
                finally
                {
                    base.Dispose();
                }
            }
        }
    }
}
