/*
 * Assembles a database instance from its parts. It connects Redis and RabbitMQ when the
 * configuration asks for them, obtains the file archive and security modifier, and passes them
 * with the caller's services into Database. Each disposable obtained along the way, starting with
 * the caller's storage pool, is tracked so that a failure at any step disposes them all and
 * rethrows. Message databases are built directly from the supplied pool, loaders and search.
 */
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.RabbitMqConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.ExtendedLog;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.ServerExtensions.SDK;
using log4net;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Server
{
    internal class DatabaseFactory : IDatabaseFactory
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabaseFactory));

        private readonly IRedisDatabaseManagerFactory _redisDatabaseManagerFactory;

        /// <summary>
        /// Without an injected factory the default RedisDatabaseManagerFactory is used.
        /// </summary>
        public DatabaseFactory(IRedisDatabaseManagerFactory redisDatabaseManagerFactory = null)
        {
            _redisDatabaseManagerFactory = redisDatabaseManagerFactory ?? new RedisDatabaseManagerFactory();
        }

        public IDisposableDatabase CreateDatabase(string databaseName, IDatabasesConfiguration databasesConfiguration, 
            IDomainInfoProvider domainInfoProvider, IFileArchiveConfiguration faConfig,
            IMetricsEvents metricsEvents, IServerApiFactoryRegistry serverApiFactoryRegistry, 
            IServerStoragePool serverStoragePool, ICachingLayer cachingLayer,
            IServerSearchIndexUpdater indexUpdater,
            INotificationClasses notificationClasses, IChangesetQueue changesetQueue)
        {
            var extendedLoggerFactory = new ExtendedLoggerFactory(databasesConfiguration);
            // The storage pool is in the list from the start, so a failed creation disposes the
            // pool the caller passed in.
            var disposeList = new List<IDisposable>() { serverStoragePool };
            try
            {
                var connectionData = databasesConfiguration.GetDatabaseConnectionData(databaseName);

                IRedisDatabaseManager redis = null;
                // Redis is used only when a connection string is configured. The caching layer is
                // subscribed to Redis callbacks, and both the subscription and the manager join
                // the dispose list.
                if (connectionData.RedisConfig?.ConnectionString != null)
                {
                    redis = _redisDatabaseManagerFactory.Create(databasesConfiguration.NodeId, connectionData.RedisConfig, databasesConfiguration.PipeName);
                    Logger.Info(redis.IsConnected ? "Connected to Redis" : "Can`t connect to Redis");
                    var su = redis.Subscribe(new CachingLayerRedisCallbackListener(cachingLayer));
                    disposeList.Add(su);
                    disposeList.Add(redis);
                }

                IExternalTasksQueueManager manager = null;
                var rabbitMqConfig = databasesConfiguration.Configuration.RabbitMqConfig;
                if (rabbitMqConfig != null)
                {
                    // The asynchronous connect is waited on synchronously, and GetResult rethrows
                    // the PilotServerException from GetRabbitMqConnectionAsync without wrapping it
                    // in AggregateException.
                    manager = GetRabbitMqConnectionAsync(rabbitMqConfig).GetAwaiter().GetResult();
                    Logger.Info(manager.IsConnected ? "Connected to RabbitMq" : "Can`t connect to RabbitMq");
                    disposeList.Add(manager);
                }
                var inheritableAccessDataStorage = new ServerInheritableAccessDataStorage(cachingLayer);
                // The file archive receives the Redis manager, which is null when Redis is not
                // configured.
                var fileArchive = faConfig.GetFileArchive(databaseName, serverStoragePool, redis);
                disposeList.Add(fileArchive);
                var accessProvider = new Welletec.Pilot.Core.ContextAwareInheritableAccessStorage(inheritableAccessDataStorage);
                var objModifier = new ObjectSecurity(accessProvider);

                var db = new Database(serverStoragePool, fileArchive, objModifier, domainInfoProvider, extendedLoggerFactory, indexUpdater, cachingLayer, notificationClasses,
                    redis, manager, databaseName, metricsEvents, databasesConfiguration, serverApiFactoryRegistry, changesetQueue);

                return db;
            }
            catch
            {
                // Disposes in the order the resources were acquired, then rethrows the original
                // exception unchanged.
                disposeList.ForEach(x => x.Dispose());
                throw;
            }
        }

        public IMessageDatabase CreateMessageDatabase(
            IDatabaseConnectionData config,
            Func<Guid, Task<DObject>> loadObj,
            Func<int, Task<INPerson>> loadPerson,
            IServerSearchIndexUpdater indexUpdater, IMessagesStoragePool messagesStoragePool, Welletec.Pilot.Core.Search.IMessageSearch messageSearch)
        {
            // Only the pool, loaders, index updater and search go into MessageDatabase.
            return new MessageDatabase(
                messagesStoragePool, loadObj, loadPerson, indexUpdater, messageSearch);
        }

        private async Task<IExternalTasksQueueManager> GetRabbitMqConnectionAsync(RabbitConfig rabbitMqConfig)
        {
            try
            {
                // The stored password is decrypted with AesEx before connecting.
                var password = AesEx.DecryptAes(rabbitMqConfig.EncryptedPassword);
                return await RabbitExternalTasksQueueManager.CreateAsync(rabbitMqConfig.UserName, password, rabbitMqConfig.HostName, rabbitMqConfig.Port);
            }
            catch (RabbitMQ.Client.Exceptions.BrokerUnreachableException ex)
            {
                // An unreachable broker and any other failure get different message prefixes, and
                // both keep the original as the inner exception.
                throw new PilotServerException("RabbitMQ unreachable: " + ex.Message, ex);
            }
            catch (Exception ex) { throw new PilotServerException("RabbitMQ init failed: " + ex.Message, ex); }
        }
    }
}
