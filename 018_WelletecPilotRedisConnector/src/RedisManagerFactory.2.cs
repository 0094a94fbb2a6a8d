/*
 * Hands out shared, reference-counted Redis managers. Equal manager keys return the same cluster
 * or database manager, and managers built from the same connection string and additional key share
 * one multiplexer. All counts live in static dictionaries guarded by one lock. A manager's Dispose
 * goes through OnDispose, which lowers the counts and lets the real base Dispose run only when the
 * manager's last holder releases it. Multiplexer connection events fan out to the listeners
 * registered for that multiplexer key, after a CLUSTER INFO health check.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Welletec.Pilot.Common;

using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector
{
    public class RedisManagerFactory
    {
        /// <summary>
        /// Being protected and static, a derived type can replace it, and the replacement applies
        /// to every multiplexer created afterwards in the process.
        /// </summary>
        protected static Func<ConfigurationOptions, IRedisLogger, IConnectionMultiplexer> MultiplexerFactory = (options, logger) => ConnectionMultiplexer.Connect(options);

        /// <summary>
        /// Maps a multiplexer key to its shared multiplexer and a usage count; only read or changed
        /// while Locker is held.
        /// </summary>
        private static readonly Dictionary<string, InstanceUsages<IConnectionMultiplexer>> Multiplexers = new Dictionary<string, InstanceUsages<IConnectionMultiplexer>>();
        /// <summary>
        /// Maps a manager key to its shared manager and holder count; a repeat request with the
        /// same key returns the stored instance.
        /// </summary>
        private static readonly Dictionary<string, InstanceUsages<IRedisManagerBase>> Managers = new Dictionary<string, InstanceUsages<IRedisManagerBase>>();
        /// <summary>
        /// Listener list per multiplexer key. The event handlers capture the list object itself,
        /// and each list is locked on its own when it is added to or copied.
        /// </summary>
        private static readonly Dictionary<string, List<IRedisConnectionListener>> ConnectionListeners = new Dictionary<string, List<IRedisConnectionListener>>();
        private static readonly object Locker = new object();

        protected RedisManagerFactory()
        {
        }

        /// <summary>
        /// The key combines connection string, cluster id and additionalKey, so callers with the
        /// same three values share one manager whatever their nodeId. The first caller's nodeId and
        /// logger are the ones used, and connectionListener is registered only when a new manager
        /// is built.
        /// </summary>
        public static IRedisClusterManager GetClusterManager(Guid nodeId, RedisConfig config, IRedisLogger logger, IRedisConnectionListener connectionListener, string additionalKey = null)
        {
            var managerKey = GetClusterManagerKey(config, additionalKey);
            return GetManager<IRedisClusterManager>(config, managerKey, logger, nodeId, additionalKey, connectionListener) as IRedisClusterManager;
        }

        /// <summary>
        /// Folds the node id into the manager key: additionalKey null and node id N give the extra
        /// text "_N", so each node gets its own database manager. The multiplexer key uses
        /// additionalKey alone, so those managers still share a multiplexer.
        /// </summary>
        public static IRedisDatabaseManager GetDatabaseManager(Guid nodeId, RedisConfig config, IRedisLogger logger, string additionalKey = null)
        {
            var managerKey = GetDatabaseManagerKey(config, $"{additionalKey}_{nodeId}");
            return GetManager<IRedisDatabaseManager>(config, managerKey, logger, nodeId, additionalKey) as IRedisDatabaseManager;
        }

        /// <summary>
        /// Must be called while holding Locker, because the dictionaries are not synchronized. It
        /// either builds a multiplexer for the key with a count of 1 or adds a usage to the
        /// existing one, then appends connectionListener, if any, to that key's list.
        /// </summary>
        private static IConnectionMultiplexer GetMultiplexer(RedisConfig config, IRedisLogger logger, string multiplexerKey, IRedisConnectionListener connectionListener)
        {
            IConnectionMultiplexer multiplexer;
            if (!Multiplexers.TryGetValue(multiplexerKey, out var connectionInstance))
            {
                var options = ConfigurationOptions.Parse(config.ConnectionString.ConnectionString);
                // Lets Connect return when no server is reachable yet; the multiplexer keeps
                // reconnecting in the background instead of throwing.
                options.AbortOnConnectFail = false;

                // The config holds only the encrypted password, and it is decrypted into the
                // options here; RedisStatics.GetRedisConnectionString produces this split form.
                if (!string.IsNullOrEmpty(config.ConnectionString.EncryptedPassword))
                {
                    options.Password = AesEx.DecryptAes(config.ConnectionString.EncryptedPassword);
                }

                multiplexer = MultiplexerFactory(options, logger);
                // The list is stored before the handlers are attached and each handler closes over
                // it, so listeners added later are still notified.
                var listeners = new List<IRedisConnectionListener>();
                ConnectionListeners[multiplexerKey] = listeners;
                multiplexer.ConnectionFailed += (s, e) =>
                {
                    logger.Info("Connection failed to " + e.EndPoint);
                    logger.Info(multiplexer.GetStatus());
                    // A failure on one endpoint counts as a loss only if the multiplexer is fully
                    // disconnected or the first connected server reports an unhealthy cluster.
                    if (!multiplexer.IsConnected || !CheckHealth(multiplexer, logger))
                    {
                        // Iterates over a copy, so a listener that subscribes or unsubscribes
                        // during the callback cannot break the loop.
                        foreach (var listener in SnapshotListeners(listeners))
                        {
                            listener.OnConnectionLost();
                        }
                    }
                };

                multiplexer.ConnectionRestored += (s, e) =>
                {
                    logger.Info("Connection restored");
                    logger.Info(multiplexer.GetStatus());

                    // Restoration is reported only if the restored endpoint itself passes the
                    // health check.
                    if (CheckHealth(multiplexer.GetServer(e.EndPoint), logger))
                    {
                        foreach (var listener in SnapshotListeners(listeners))
                        {
                            listener.OnConnectionRestored();
                        }
                    }
                };

                multiplexer.ConfigurationChanged += (s, e) =>
                {
                    logger.Info("Configuration changed");
                    logger.Info(multiplexer.GetStatus());
                };

                connectionInstance = new InstanceUsages<IConnectionMultiplexer>(multiplexer);
                Multiplexers.Add(multiplexerKey, connectionInstance);
            }
            else
            {
                // Each call on an existing key adds one usage, matching the single decrement
                // OnDispose makes per manager release.
                connectionInstance.Usages++;
            }

            if (connectionListener != null)
            {
                // The indexer relies on the list created together with the multiplexer; OnDispose
                // removes both together.
                var registered = ConnectionListeners[multiplexerKey];
                lock (registered)
                {
                    registered.Add(connectionListener);
                }
            }

            return connectionInstance.Instance;
        }

        /// <summary>
        /// Copies while holding the same lock that Add takes, so a registration cannot change the
        /// list mid-copy.
        /// </summary>
        private static IRedisConnectionListener[] SnapshotListeners(List<IRedisConnectionListener> listeners)
        {
            lock (listeners)
            {
                return listeners.ToArray();
            }
        }

        /// <summary>
        /// Decides on the first connected server found; with no server connected, the cluster
        /// counts as unhealthy.
        /// </summary>
        private static bool CheckHealth(IConnectionMultiplexer multiplexer, IRedisLogger logger)
        {
            foreach (var server in multiplexer.GetServers())
            {
                if (server.IsConnected)
                {
                    return CheckHealth(server, logger);
                }
            }

            return false;
        }

        /// <summary>
        /// Runs CLUSTER INFO, and a reply containing "cluster_state:ok" means healthy. A server
        /// without cluster mode answers with an error, caught as RedisServerException, and then its
        /// connection flag decides. Any other error is logged and counts as unhealthy.
        /// </summary>
        private static bool CheckHealth(IServer server, IRedisLogger logger)
        {
            try
            {
                var val = (string)server.Execute("CLUSTER", "INFO");
                if (val == null)
                {
                    return server.IsConnected;
                }

                logger.Info(val);
                return val.Contains("cluster_state:ok");
            }
            catch (RedisServerException)
            {
                return server.IsConnected;
            }
            catch (Exception ex)
            {
                logger.Info("failed to retrieve cluster info");
                logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Holding Locker, returns the stored manager for managerKey after adding one usage to it
        /// and one to its multiplexer, or builds a new one. A new manager gets a multiplexer from
        /// GetMultiplexer, a wrapper type chosen by T and an onDispose closure bound to both keys.
        /// Any T other than the two manager interfaces throws.
        /// </summary>
        private static IRedisManagerBase GetManager<T>(RedisConfig config, string managerKey, IRedisLogger logger, Guid nodeId, string additionalKey = null, IRedisConnectionListener connectionListener = null)
        {
            var multiplexerKey = GetMultiplexerKey(config, additionalKey);

            lock (Locker)
            {
                if (Managers.TryGetValue(managerKey, out var instance))
                {
                    // Every manager holder also holds one multiplexer usage, so this entry exists
                    // while the manager entry does.
                    Multiplexers[multiplexerKey].Usages++;
                    instance.Usages++;
                    return instance.Instance;
                }

                var multiplexer = GetMultiplexer(config, logger, multiplexerKey, connectionListener);

                IRedisManagerBase manager;

                // Each holder's Dispose runs this closure, and its result decides whether the
                // wrapper's base Dispose runs.
                Func<bool> onDispose = () => OnDispose(multiplexerKey, managerKey);
                if (typeof(T) == typeof(IRedisClusterManager))
                {
                    var clusterManager = new RedisClusterManagerWrapper(config, multiplexer, logger, onDispose, nodeId);
                    clusterManager.Initialize();
                    // Called without await, so GetManager can return while this is still in
                    // progress.
                    clusterManager.RefreshAliveNodeAsync();
                    manager = clusterManager;
                }
                else if (typeof(T) == typeof(IRedisDatabaseManager))
                {
                    var dbManager = new RedisDatabaseManagerWrapper(config, multiplexer, logger, onDispose, nodeId);
                    dbManager.Initialize();
                    manager = dbManager;
                }
                else
                {
                    throw new Exception("Unknown manager type: " + typeof(T).Name);
                }

                Managers.Add(managerKey, new InstanceUsages<IRedisManagerBase>(manager));

                return manager;
            }
        }

        /// <summary>
        /// Gives the base class the shared multiplexer through a closure and routes Dispose through
        /// the factory's counts, so the base teardown runs only for the last holder.
        /// </summary>
        private class RedisClusterManagerWrapper : RedisClusterManager
        {
            private readonly Func<bool> _onDispose;

            internal RedisClusterManagerWrapper(
                RedisConfig config,
                IConnectionMultiplexer multiplexer,
                IRedisLogger logger,
                Func<bool> onDispose,
                Guid nodeId
            ) : base(config, () => multiplexer, logger, nodeId)
            {
                _onDispose = onDispose;
            }

            public override void Dispose()
            {
                if (_onDispose())
                {
                    base.Dispose();
                }
            }
        }

        private class RedisDatabaseManagerWrapper : RedisDatabaseManager
        {
            private readonly Func<bool> _onDispose;

            internal RedisDatabaseManagerWrapper(
                RedisConfig config,
                IConnectionMultiplexer multiplexer,
                IRedisLogger logger,
                Func<bool> onDispose,
                Guid nodeId
            ) : base(config, () => multiplexer, logger, nodeId)
            {
                _onDispose = onDispose;
            }

            public override void Dispose()
            {
                if (_onDispose())
                {
                    base.Dispose();
                }
            }
        }

        /// <summary>
        /// Pairs a shared instance with its holder count, starting at 1 for the creator.
        /// </summary>
        private class InstanceUsages<T>
        {
            public T Instance { get; }
            public int Usages { get; set; }

            public InstanceUsages(T instance)
            {
                Instance = instance;
                Usages = 1;
            }
        }

        /// <summary>
        /// Returns true only when the manager's last usage is released. Channels are unsubscribed
        /// only when that last usage is released.
        /// </summary>
        private static bool OnDispose(string multiplexerKey, string managerKey)
        {
            var connectionMultiplexerDisposed = false;
            lock (Locker)
            {
                // Example with two holders and a multiplexer count of 2. The first release takes
                // the manager count from 2 to 1 and the multiplexer count from 2 to 1, and returns
                // false. The second release unsubscribes and removes the manager, disposes the
                // multiplexer and returns true.
                if (Managers.TryGetValue(managerKey, out var instance))
                {
                    if (instance.Usages == 1)
                    {
                        instance.Instance.UnsubscribeChannels();
                        Managers.Remove(managerKey);
                        connectionMultiplexerDisposed = true;
                    }

                    instance.Usages--;
                }

                if (Multiplexers.TryGetValue(multiplexerKey, out var connectionInstance))
                {
                    if (connectionInstance.Usages == 1)
                    {
                        Multiplexers.Remove(multiplexerKey);
                        ConnectionListeners.Remove(multiplexerKey);
                        // Disposes the multiplexer while still holding Locker and before the
                        // wrapper's base Dispose runs.
                        connectionInstance.Instance.Dispose();
                    }
                    else
                    {
                        connectionInstance.Usages--;
                    }
                }
            }

            return connectionMultiplexerDisposed;
        }

        /// <summary>
        /// Example: connection string C with additionalKey "x" gives "Cx"; with null, the key is
        /// just C.
        /// </summary>
        private static string GetMultiplexerKey(RedisConfig config, string additionalKey = null)
        {
            var key = $"{config.ConnectionString.ConnectionString}";

            if (additionalKey != null)
            {
                key += additionalKey;
            }

            return key;
        }

        /// <summary>
        /// Example: connection string C, cluster id 5 and additionalKey "x" give "C_5x".
        /// </summary>
        private static string GetClusterManagerKey(RedisConfig config, string additionalKey = null)
        {
            var key = $"{config.ConnectionString.ConnectionString}_{config.ClusterId}";

            if (additionalKey != null)
            {
                key += additionalKey;
            }

            return key;
        }

        /// <summary>
        /// Example: C, cluster id 5, database id D and "x" give "C_5x_Dx", which never equals a
        /// cluster key for the same inputs.
        /// </summary>
        private static string GetDatabaseManagerKey(RedisConfig config, string additionalKey = null)
        {
            var key = $"{GetClusterManagerKey(config, additionalKey)}_{config.DatabaseId}";

            if (additionalKey != null)
            {
                key += additionalKey;
            }

            return key;
        }
    }
}
