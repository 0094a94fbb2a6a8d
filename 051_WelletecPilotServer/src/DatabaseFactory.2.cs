/*
 * Builds a Database for a named configuration together with the connections it needs, and a
 * MessageDatabase from parts that already exist. CreateDatabase connects to Redis and RabbitMQ
 * only when each is configured, obtains the file archive, and passes these with the supplied
 * services to the Database constructor. Every disposable it creates, plus the given storage pool,
 * is collected so that an exception at any step disposes them all before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.Core.Search;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.RabbitMqConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.Cluster;
using Welletec.Pilot.Server.ExtendedLog;
using Welletec.Pilot.Server.ExtendedLog.Settings;
using Welletec.Pilot.Server.Notifications;
using Welletec.Pilot.ServerExtensions.SDK;
using log4net;

namespace Welletec.Pilot.Server
{
    class DatabaseFactory : IDatabaseFactory
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DatabaseFactory));

        public IDisposableDatabase CreateDatabase(string databaseName, IDatabasesConfiguration databasesConfiguration,
            IDomainInfoProvider domainInfoProvider,
            IFileArchiveConfiguration faConfig, IMetricsEvents metricsEvents, 
            IServerApiFactoryRegistry serverApiFactoryRegistry, IServerStoragePool serverStoragePool, 
            ICachingLayer cachingLayer, IServerSearchIndexUpdater indexUpdater, INotificationClasses notificationClasses, IChangesetQueue changesetQueue)

        {
            var extendedLoggerFactory = new ExtendedLoggerFactory(databasesConfiguration);
            // The storage pool is listed first so that a failure disposes it too. On success
            // nothing is disposed here, and all of it goes to the new Database.
            var toDispose = new List<IDisposable> { serverStoragePool };
            try
            { 
            var databaseConfiguration = databasesConfiguration.GetDatabaseConnectionData(databaseName);
                IRedisDatabaseManager redisManager = null;
                // Redis is optional. When it is configured, its subscription feeds the caching
                // layer, and a failed connection is only logged, not thrown.
                if (databaseConfiguration.RedisConfig?.ConnectionString != null)
                {
                    redisManager = RedisManagerFactory.GetDatabaseManager(databasesConfiguration.NodeId, databaseConfiguration.RedisConfig, RedisLogger.GetLogger(), databasesConfiguration.PipeName);
                    Logger.Info(redisManager.IsConnected ? "Connected to Redis" : "Can`t connect to Redis");
                    var redisSubscriber = redisManager.Subscribe(new CachingLayerRedisCallbackListener(cachingLayer));
                    toDispose.Add(redisSubscriber);
                    toDispose.Add(redisManager);
                }

                IExternalTasksQueueManager queueManager = null;
                var queueSettings = databasesConfiguration.Configuration.RabbitMqConfig;
                if (queueSettings != null)
                {
                    // The method is synchronous, so it waits on the asynchronous connection here.
                    // A RabbitMQ failure surfaces as PilotServerException and triggers the cleanup
                    // below.
                    queueManager = GetRabbitMqConnectionAsync(queueSettings).GetAwaiter().GetResult();
                    Logger.Info(queueManager.IsConnected ? "Connected to RabbitMq" : "Can`t connect to RabbitMq");
                    toDispose.Add(queueManager);
                }

                var inheritableStorage = new ServerInheritableAccessDataStorage(cachingLayer);
                // redisManager is still null here when Redis is not configured.
                var fileArchive = faConfig.GetFileArchive(databaseName, serverStoragePool, redisManager);
                toDispose.Add(fileArchive);
                var objectSecurity = new ObjectSecurity(new ContextAwareAccessProvider(inheritableStorage));
                
                return new Database(serverStoragePool, fileArchive, objectSecurity, domainInfoProvider, extendedLoggerFactory, 
                     indexUpdater, cachingLayer, notificationClasses, redisManager, queueManager, databaseName, metricsEvents, databasesConfiguration, serverApiFactoryRegistry, changesetQueue);
            }
            catch
            {
                toDispose.ForEach(x => x.Dispose());
                // A bare throw keeps the original exception and its stack trace.
                throw;
            }
        }

        public IMessageDatabase CreateMessageDatabase(IDatabaseConnectionData config,
            Func<Guid, Task<DataClasses.DObject>> loadObj,
            Func<int, Task<DataClasses.INPerson>> loadPerson,
            IServerSearchIndexUpdater indexUpdater, IMessagesStoragePool messagesStoragePool, IMessageSearch messageSearch)
        {
            return new MessageDatabase(messagesStoragePool, loadObj, loadPerson, indexUpdater, messageSearch);
        }
        /// <summary>
        /// The stored password is decrypted with AesEx just before connecting. An unreachable
        /// broker and any other failure get different message prefixes, but both are wrapped in
        /// PilotServerException with the original as the inner exception.
        /// </summary>
        private async Task<IExternalTasksQueueManager> GetRabbitMqConnectionAsync(RabbitConfig rabbitMqConfig)
        {
            try
            {
                return await RabbitExternalTasksQueueManager.CreateAsync(rabbitMqConfig.UserName, AesEx.DecryptAes(rabbitMqConfig.EncryptedPassword), rabbitMqConfig.HostName, rabbitMqConfig.Port);
            }
            catch (RabbitMQ.Client.Exceptions.BrokerUnreachableException ex)
            {
                throw new PilotServerException("RabbitMQ unreachable: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new PilotServerException("RabbitMQ init failed: " + ex.Message, ex);
            }
        }
    }
}
