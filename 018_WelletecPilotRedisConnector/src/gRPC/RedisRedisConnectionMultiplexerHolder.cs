/*
 * Owns the one Redis connection multiplexer that other code reads through Multiplexer, created
 * once at startup with the password decrypted from the config. Connection failure and restore
 * events are logged and handed to async handlers. Those handlers confirm the state with a cluster
 * health check before telling the single injected listener. A one-slot semaphore makes the
 * handlers run one at a time, so a restore check cannot interleave with a failure check.
 * Multiplexer stays null until InitializeAsync has finished.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Server.Core.gRPC;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector.gRPC
{
    public class RedisRedisConnectionMultiplexerHolder : IRedisConnectionMultiplexerHolder, IStartupInitializable, IDisposable
    {
        private readonly IRedisLogger _redisLogger;
        private readonly IRedisConnectionListener _connectionListener;
        private readonly RedisConfig _redisConfig;
        
        private readonly SemaphoreSlim _connectionEventsLock = new SemaphoreSlim(1, 1);

        public RedisRedisConnectionMultiplexerHolder(IRedisLogger logger, IRedisConnectionListener connectionListener, RedisConfig redisConfig)
        {
            _redisLogger = logger;
            _connectionListener = connectionListener;
            _redisConfig = redisConfig;
        }

        public IConnectionMultiplexer Multiplexer { get; private set; }

        /// <summary>
        /// Before initialization Multiplexer is null and Dispose does nothing.
        /// </summary>
        public void Dispose() => Multiplexer?.Dispose();

        /// <summary>
        /// Multiplexer is set only after the handlers are attached, so readers never get a
        /// multiplexer without them.
        /// </summary>
        async Task IStartupInitializable.InitializeAsync()
        {
            var options = ConfigurationOptions.Parse(_redisConfig.ConnectionString.ConnectionString);
            // Lets ConnectAsync complete even when Redis is down at startup; reconnecting is left
            // to the multiplexer.
            options.AbortOnConnectFail = false;
            if (!string.IsNullOrEmpty(_redisConfig.ConnectionString.EncryptedPassword))
                options.Password = AesEx.DecryptAes(_redisConfig.ConnectionString.EncryptedPassword);
            var multiplexer = await ConnectionMultiplexer.ConnectAsync(options);
            
            // готовый мультиплексер не меняется.
            // меняется IsConnected + события
            // на напрямую ивенты в менеджеры можно не выписываться,
            // нужно только зарегистрировать один обработчик.
            multiplexer.ConnectionFailed += (_, e) =>
            {
                _redisLogger.Info("Connection failed to " + e.EndPoint);
                _redisLogger.Info(multiplexer.GetStatus());
                // The returned task is not awaited; the handler catches and logs its own
                // exceptions.
                HandleConnectionFailedAsync(multiplexer);
            };
            multiplexer.ConnectionRestored += (_, e) =>
            {
                _redisLogger.Info("Connection restored");
                _redisLogger.Info(multiplexer.GetStatus());
                HandleConnectionRestoredAsync(multiplexer, e);
            };
            multiplexer.ConfigurationChanged += (_, __) =>
            {
                _redisLogger.Info("Configuration changed");
                _redisLogger.Info(multiplexer.GetStatus());
            };
            Multiplexer = multiplexer;
        }

        /// <remarks>
        /// Internal, for unit tests only.
        /// </remarks>
        internal async Task HandleConnectionFailedAsync(IConnectionMultiplexer multiplexer)
        {
            await _connectionEventsLock.WaitAsync();
            
            try
            {
                // The health check runs only while the multiplexer still reports a connection. Any
                // exception, including one from the listener, is logged, and the semaphore is
                // released in every case.
                var connectionLost = !multiplexer.IsConnected || !await CheckHealthAsync(multiplexer);
                if (connectionLost)
                    _connectionListener.OnConnectionLost();
            }
            catch (Exception exception)
            {
                _redisLogger.Info("Failed to handle Redis connection failure event.");
                _redisLogger.Error(exception);
            }
            finally
            {
                _connectionEventsLock.Release();
            }
        }

        /// <remarks>
        /// Internal, for unit tests only.
        /// </remarks>
        internal async Task HandleConnectionRestoredAsync(IConnectionMultiplexer multiplexer, ConnectionFailedEventArgs eventArgs)
        {
            await _connectionEventsLock.WaitAsync();
            
            try
            {
                // Only the endpoint that came back is checked, not the whole multiplexer.
                var server = multiplexer.GetServer(eventArgs.EndPoint);

                if (await CheckHealthAsync(server))
                    _connectionListener.OnConnectionRestored();
            }
            catch (Exception exception)
            {
                _redisLogger.Info("Failed to handle Redis connection restored event.");
                _redisLogger.Error(exception);
            }
            finally
            {
                _connectionEventsLock.Release();
            }
        }

        /// <summary>
        /// Checks the first connected server only and reports false if no server is connected.
        /// </summary>
        private async Task<bool> CheckHealthAsync(IConnectionMultiplexer multiplexer)
        {
            var servers = multiplexer.GetServers();
            foreach (var server in servers)
            {
                if (server.IsConnected)
                {
                    return await CheckHealthAsync(server);
                }
            }

            return false;
        }
        
        /// <summary>
        /// A cluster must report cluster_state:ok. A null reply, or a non-cluster server that
        /// raises RedisServerException, falls back to IsConnected; other errors are logged and
        /// count as unhealthy.
        /// </summary>
        private async Task<bool> CheckHealthAsync(IServer server)
        {
            try
            {
                var res = (string)await server.ExecuteAsync("CLUSTER", "INFO");
                if (res == null) return server.IsConnected;
                _redisLogger.Info(res);
                return res.Contains("cluster_state:ok");
            }
            // error: This operation is not available unless cluster-enabled is true
            catch (RedisServerException)
            {
                return server.IsConnected;
            }
            catch (Exception e)
            {
                _redisLogger.Info("failed to retrieve cluster info");
                _redisLogger.Error(e);
                return false;
            }
        }
    }
}
