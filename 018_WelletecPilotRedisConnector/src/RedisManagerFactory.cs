/*
 * Hands out process-wide, reference-counted Redis managers and connection multiplexers. Both are
 * cached in static dictionaries under one lock and keyed by strings built from the config.
 * GetClusterManager and GetDatabaseManager build a manager key and go through GetManager.
 * GetManager either reuses a cached manager or gets a multiplexer from GetMultiplexer and wraps a
 * new manager around it. Each wrapper's Dispose calls OnDispose, which drops one usage of the
 * manager and of its multiplexer; the wrapper really disposes only when its manager's last usage
 * goes. Listeners registered per multiplexer hear of loss or restore once a health check confirms
 * the state.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using StackExchange.Redis;

namespace Welletec.Pilot.RedisConnector
{
    public class RedisManagerFactory
    {
        private static readonly Dictionary<string, InstanceUsages<IConnectionMultiplexer>> Multiplexers =
            new Dictionary<string, InstanceUsages<IConnectionMultiplexer>>();

        private static readonly Dictionary<string, InstanceUsages<IRedisManagerBase>> Managers =
            new Dictionary<string, InstanceUsages<IRedisManagerBase>>();

        /// <summary>
        /// Listener lists per multiplexer key. Each list is locked on its own because the
        /// multiplexer's event handlers read it outside Locker.
        /// </summary>
        private static readonly Dictionary<string, List<IRedisConnectionListener>> ConnectionListeners =
            new Dictionary<string, List<IRedisConnectionListener>>();

        private static readonly object Locker = new object();

        /// <summary>
        /// Creates the connection for a new multiplexer key. Derived classes may replace it; the
        /// default ignores the logger and connects synchronously.
        /// </summary>
        protected static Func<ConfigurationOptions, IRedisLogger, IConnectionMultiplexer> MultiplexerFactory =
            (options, logger) => ConnectionMultiplexer.Connect(options);

        protected RedisManagerFactory()
        {
        }

        /// <summary>
        /// The wrapper's multiplexer is fixed at construction, and base.Dispose runs only when
        /// OnDispose reports the last usage of this manager; the database wrapper below follows the
        /// same pattern.
        /// </summary>
        private class RedisClusterManagerWrapper : RedisClusterManager
        {
            private readonly Func<bool> _onDispose;

            internal RedisClusterManagerWrapper(RedisConfig config, IConnectionMultiplexer multiplexer, IRedisLogger logger, Func<bool> onDispose, Guid nodeId)
                : base(config, () => multiplexer, logger, nodeId)
            {
                _onDispose = onDispose;
            }

            public override void Dispose()
            {
                if (_onDispose())
                    base.Dispose();
            }
        }

        private class RedisDatabaseManagerWrapper : RedisDatabaseManager
        {
            private readonly Func<bool> _onDispose;

            internal RedisDatabaseManagerWrapper(RedisConfig config, IConnectionMultiplexer multiplexer, IRedisLogger logger, Func<bool> onDispose, Guid nodeId)
                : base(config, () => multiplexer, logger, nodeId)
            {
                _onDispose = onDispose;
            }

            public override void Dispose()
            {
                if (_onDispose())
                    base.Dispose();
            }
        }

        /// <summary>
        /// Usages starts at 1 because the holder is created for the caller that asked for the
        /// instance.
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

        public static IRedisClusterManager GetClusterManager(Guid nodeId, RedisConfig config, IRedisLogger logger, 
            IRedisConnectionListener connectionListener, string additionalKey = null)
        {
            // Example: connection string "h:1", ClusterId "c" and additionalKey "A" give the
            // manager key "h:1_cA" and the multiplexer key "h:1A". Cluster managers with different
            // ClusterIds but the same connection string and additionalKey therefore share one
            // multiplexer.
            var key = GetClusterManagerKey(config, additionalKey);
            return GetManager<IRedisClusterManager>(config, key, logger, nodeId, additionalKey, connectionListener) as IRedisClusterManager;
        }

        public static IRedisDatabaseManager GetDatabaseManager(Guid nodeId, RedisConfig config, IRedisLogger logger, 
            string additionalKey = null)
        {
            // The suffix carries the node id, so each node id gets its own database manager. With
            // additionalKey null and DatabaseId "d", node N gets the key "h:1_c_N_d_N", while the
            // multiplexer key is just "h:1".
            var key = GetDatabaseManagerKey(config, $"{additionalKey}_{nodeId}");
            return GetManager<IRedisDatabaseManager>(config, key, logger, nodeId, additionalKey) as IRedisDatabaseManager;
        }

        /// <summary>
        /// Call only under Locker. The first call creates the multiplexer and later calls add one
        /// usage each. Every caller's connection listener hears the multiplexer's events.
        /// </summary>
        private static IConnectionMultiplexer GetMultiplexer(RedisConfig config, IRedisLogger logger,
            string multiplexerKey, IRedisConnectionListener connectionListener)
        {
            IConnectionMultiplexer multiplexer;
            InstanceUsages<IConnectionMultiplexer> instanceUsages;
            if (!Multiplexers.TryGetValue(multiplexerKey, out instanceUsages))
            {
                var options = ConfigurationOptions.Parse(config.ConnectionString.ConnectionString);
                // With AbortOnConnectFail off, connecting does not throw when Redis is
                // unreachable, and the multiplexer keeps reconnecting in the background.
                options.AbortOnConnectFail = false;
                // The stored connection string has no password; the password is kept encrypted on
                // its own, in the form GetRedisConnectionString produces.
                if (!string.IsNullOrEmpty(config.ConnectionString.EncryptedPassword))
                    options.Password = AesEx.DecryptAes(config.ConnectionString.EncryptedPassword);
                multiplexer = MultiplexerFactory(options, logger);
                var listeners = new List<IRedisConnectionListener>();
                // The handlers below capture this same list object, which later GetMultiplexer
                // calls for this key fill.
                ConnectionListeners[multiplexerKey] = listeners;
                multiplexer.ConnectionFailed += (s, e) =>
                {
                    logger.Info("Connection failed to " + e.EndPoint);
                    logger.Info(multiplexer.GetStatus());
                    // Listeners hear of a loss only when the whole multiplexer is disconnected or
                    // the first connected server fails its health check. One endpoint dropping
                    // while the cluster stays ok is not passed on.
                    if (!multiplexer.IsConnected || !CheckHealth(multiplexer, logger))
                        foreach (var listener in SnapshotListeners(listeners))
                            listener.OnConnectionLost();
                };
                multiplexer.ConnectionRestored += (s, e) =>
                {
                    logger.Info("Connection restored");
                    logger.Info(multiplexer.GetStatus());
                    // Only the restored endpoint's server is checked before the listeners are
                    // told.
                    if (CheckHealth(multiplexer.GetServer(e.EndPoint), logger))
                        foreach (var listener in SnapshotListeners(listeners))
                            listener.OnConnectionRestored();
                };
                multiplexer.ConfigurationChanged += (s, e) =>
                {
                    logger.Info("Configuration changed");
                    logger.Info(multiplexer.GetStatus());
                };
                instanceUsages = new InstanceUsages<IConnectionMultiplexer>(multiplexer);
                Multiplexers.Add(multiplexerKey, instanceUsages);
            }
            else
            {
                // A later caller for the same key only adds a usage; the options, password and
                // handlers from the first call stay in force.
                instanceUsages.Usages++;
            }
            if (connectionListener != null)
            {
                var registered = ConnectionListeners[multiplexerKey];
                lock (registered)
                    registered.Add(connectionListener);
            }
            return instanceUsages.Instance;
        }

        /// <summary>
        /// Copies the list under its lock so the handlers can notify listeners while other threads
        /// register new ones.
        /// </summary>
        private static IRedisConnectionListener[] SnapshotListeners(List<IRedisConnectionListener> listeners)
        {
            lock (listeners)
                return listeners.ToArray();
        }
        
        /// <summary>
        /// Judges health by the first connected server only; with no server connected it returns
        /// false.
        /// </summary>
        private static bool CheckHealth(IConnectionMultiplexer multiplexer, IRedisLogger logger)
        {
            var servers = multiplexer.GetServers();
            foreach (var server in servers)
            {
                if (server.IsConnected)
                {
                    return CheckHealth(server, logger);
                }
            }

            return false;
        }
        
        /// <summary>
        /// Returns true for a cluster that reports cluster_state:ok. A null reply, or a server
        /// without cluster mode, falls back to the server's IsConnected; any other error is logged
        /// and counts as unhealthy.
        /// </summary>
        private static bool CheckHealth(IServer server, IRedisLogger logger)
        {
            try
            {
                var res = (string)server.Execute("CLUSTER", "INFO");
                if (res == null) return server.IsConnected;
                logger.Info(res);
                return res.Contains("cluster_state:ok");
            }
            catch (RedisServerException)
            {
                // error: This operation is not available unless cluster-enabled is true
                return server.IsConnected;
            }
            catch (Exception e)
            {
                logger.Info("failed to retrieve cluster info");
                logger.Error(e);
                return false;
            }
        }

        private static IRedisManagerBase GetManager<T>(RedisConfig config, string managerKey, IRedisLogger logger, Guid nodeId,
            string additionalKey = null, IRedisConnectionListener connectionListener = null)
        {
            var multiplexerKey = GetMultiplexerKey(config, additionalKey);
            lock (Locker)
            {
                // A cached manager also holds one usage of its multiplexer, so OnDispose can
                // release both on each Dispose. Only the first caller for a manager key reaches
                // GetMultiplexer, so only that caller's listener is registered.
                if (Managers.TryGetValue(managerKey, out var managerHolder))
                {
                    Multiplexers[multiplexerKey].Usages++;
                    managerHolder.Usages++;
                    return managerHolder.Instance;
                }

                var multiplexer = GetMultiplexer(config, logger, multiplexerKey, connectionListener);

                IRedisManagerBase res;
                // Both keys are captured here so each wrapper releases exactly the entries it was
                // counted in.
                Func<bool> onDispose = () => OnDispose(multiplexerKey, managerKey);
                var tType = typeof(T);
                if (tType == typeof(IRedisClusterManager))
                {
                    var manager = new RedisClusterManagerWrapper(config, multiplexer, logger, onDispose, nodeId);
                    manager.Initialize();
                    
                    // The returned task is not awaited, so GetManager returns without waiting for
                    // it.
                    manager.RefreshAliveNodeAsync();
                    res = manager;
                }
                else if (tType == typeof(IRedisDatabaseManager))
                {
                    var manager = new RedisDatabaseManagerWrapper(config, multiplexer, logger, onDispose, nodeId);
                    manager.Initialize();
                    res = manager;
                }
                else
                {
                    throw new Exception($"Unknown manager type: {tType.Name}");
                }

                Managers.Add(managerKey, new InstanceUsages<IRedisManagerBase>(res));
                return res;
            }
        }

        /// <summary>
        /// Returns true only when the last usage of this manager goes; only then are its channels
        /// unsubscribed, so users still sharing it keep their events. The multiplexer is disposed
        /// when its own last usage goes.
        /// </summary>
        private static bool OnDispose(string multiplexerKey, string managerKey)
        {
            // Example: two GetClusterManager calls for one key leave the manager and multiplexer
            // usages at 2. The first Dispose lowers both to 1 and returns false. The second
            // removes both entries, disposes the multiplexer and returns true.
            var isLastInstance = false;
            lock (Locker)
            {
                if (Managers.TryGetValue(managerKey, out var managerHolder))
                {
                    if (managerHolder.Usages == 1)
                    {
                        managerHolder.Instance.UnsubscribeChannels();
                        Managers.Remove(managerKey);
                        isLastInstance = true;
                    }
                    managerHolder.Usages--;
                }
                if (Multiplexers.TryGetValue(multiplexerKey, out var multiplexerHolder))
                {
                    if (multiplexerHolder.Usages == 1)
                    {
                        Multiplexers.Remove(multiplexerKey);
                        ConnectionListeners.Remove(multiplexerKey);
                        multiplexerHolder.Instance.Dispose();
                    }
                    else
                    {
                        multiplexerHolder.Usages--;
                    }
                }
                return isLastInstance;
            }
        }

        /// <summary>
        /// Appends additionalKey with no separator, so different additionalKeys get separate
        /// multiplexers.
        /// </summary>
        private static string GetMultiplexerKey(RedisConfig config, string additionalKey = null)
        {
            var key = config.ConnectionString.ConnectionString;
            if (additionalKey != null)
                key += additionalKey;
            return key;
        }

        private static string GetClusterManagerKey(RedisConfig config, string additionalKey = null)
        {
            var key = config.ConnectionString.ConnectionString + "_" + config.ClusterId;
            if (additionalKey != null)
                key += additionalKey;
            return key;
        }

        private static string GetDatabaseManagerKey(RedisConfig config, string additionalKey = null)
        {
            var key = $"{GetClusterManagerKey(config, additionalKey)}_{config.DatabaseId}";
            if (additionalKey != null)
                key += additionalKey;
            return key;
        }
    }
}
