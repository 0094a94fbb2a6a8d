/*
 * Connects to RabbitMQ and binds five named task queues to the listeners supplied by an
 * IExternalTasksListenersContainer. TryCreateAsync is the only way to get an instance, because the
 * constructor is private, and it returns null when no initialized RabbitMQ settings exist. Once
 * created, SubscribeToExternalQueuesAsync must be awaited to start receiving tasks. Dispose
 * releases each queue listener and then the queue manager. The queue names match the type strings
 * that ExternalTasksListenersContainer uses to route tasks and cancellations.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.BimConverters.Core.ExternalQueue;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.Remote;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses.RabbitMq.Interfaces;
using Welletec.Pilot.RabbitMqConnector;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.BimUtils.SettingsData;
using log4net;

namespace Welletec.Pilot.BimServer.Process.ExternalTask
{
    internal class ExternalQueueService : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ExternalQueueService));
        private readonly IExternalTasksQueueManager _queueManager;
        private readonly IExternalTasksAsyncApi _externalTasksAsyncApi;
        private readonly ServiceSettings _serviceSettings;
        private readonly string _databaseName;

        /// <summary>
        /// These stay null until SubscribeToExternalQueuesAsync assigns them, which is why Dispose
        /// uses null-conditional calls on them.
        /// </summary>
        private IExternalTaskListenerQueue _processingFileQueue;
        private IExternalTaskListenerQueue _collisionDetectorQueue;
        private IExternalTaskListenerQueue _bimModelCheckerQueue;
        private IExternalTaskListenerQueue _bimMetadataUpdateQueue;
        private IExternalTaskListenerQueue _bimCoordinationCreateQueue;

        private ExternalQueueService(IExternalTasksQueueManager queueManager, IExternalTasksAsyncApi externalTasksAsyncApi,
                                     ServiceSettings serviceSettings, string databaseName)
        {
            _queueManager = queueManager;
            _externalTasksAsyncApi = externalTasksAsyncApi;
            _serviceSettings = serviceSettings;
            _databaseName = databaseName;
        }

        /// <summary>
        /// Returns null rather than throwing when settings is null, when RabbitMqConnectionParams
        /// is null, or when IsInitialized is false, so callers must check the result before use.
        /// </summary>
        public static async Task<ExternalQueueService> TryCreateAsync(RemoteSource remoteSource, ServiceSettings settings, string databaseName)
        {
            var bimRabbitMqConfig = settings?.RabbitMqConnectionParams;
            if (bimRabbitMqConfig?.IsInitialized == true)
            {
                // The stored password is decrypted here with DecryptAes before it is passed to the
                // connection factory together with user name, host and port.
                var queueManager =
                    await RabbitExternalTasksQueueManager.CreateAsync(bimRabbitMqConfig.UserName,
                        bimRabbitMqConfig.EncryptedPassword.DecryptAes(), bimRabbitMqConfig.HostName, bimRabbitMqConfig.Port);
                Logger.Info($"Connected to RabbitMq");
                // remoteSource is stored as the IExternalTasksAsyncApi dependency.
                return new ExternalQueueService(queueManager, remoteSource, settings, databaseName);
            }

            return default(ExternalQueueService);
        }


        /// <summary>
        /// Each queue is fetched with a count and the database name and then subscribed to its
        /// listener. The first three counts come from the ThreadsCount settings and are cast to
        /// ushort. Metadata update and coordination creation use a fixed count of 10. If one await
        /// throws, the queues already assigned stay set, and Dispose still releases them.
        /// </summary>
        public async Task SubscribeToExternalQueuesAsync(IExternalTasksListenersContainer externalTasksListenersContainer)
        {
            _processingFileQueue = await _queueManager.GetQueueListenerAsync("pilot.bim.file.process",
                (ushort)_serviceSettings.ThreadsCount, _databaseName);
            _processingFileQueue.Subscribe(externalTasksListenersContainer.ProcessingFileListener);
            _collisionDetectorQueue = await _queueManager.GetQueueListenerAsync("pilot.bim.collisions.detect",
                (ushort)_serviceSettings.CollisionDetectorThreadsCount, _databaseName);
            _collisionDetectorQueue.Subscribe(externalTasksListenersContainer.CollisionDetectorListener);
            _bimModelCheckerQueue = await _queueManager.GetQueueListenerAsync("pilot.bim.model.check",
                (ushort)_serviceSettings.BimModelCheckerThreadsCount, _databaseName);
            _bimModelCheckerQueue.Subscribe(externalTasksListenersContainer.BimModelCheckerListener);
            _bimMetadataUpdateQueue = await _queueManager.GetQueueListenerAsync("pilot.bim.metadata.update", 10, _databaseName);
            _bimMetadataUpdateQueue.Subscribe(externalTasksListenersContainer.BimMetadataUpdateListener);
            _bimCoordinationCreateQueue = await _queueManager.GetQueueListenerAsync("pilot.bim.coordination.create", 10, _databaseName);
            _bimCoordinationCreateQueue.Subscribe(externalTasksListenersContainer.BimCoordinationCreateListener);
        }

        /// <summary>
        /// Queue listeners are disposed before the manager that created them. The manager itself is
        /// never null, because TryCreateAsync always passes one.
        /// </summary>
        public void Dispose()
        {
            _processingFileQueue?.Dispose();
            _collisionDetectorQueue?.Dispose();
            _bimModelCheckerQueue?.Dispose();
            _bimMetadataUpdateQueue?.Dispose();
            _bimCoordinationCreateQueue?.Dispose();
            _queueManager.Dispose();
        }
    }
}
