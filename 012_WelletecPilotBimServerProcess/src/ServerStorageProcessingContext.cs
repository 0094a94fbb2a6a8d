/*
 * Holds the operations journal and the three work queues for one server database, and rebuilds
 * each one only when needed. Initialize checks each component separately. A component is recreated
 * on the first call, when the database id changes, or when it is null, as it is after Dispose.
 * OperationsManager is built first because every queue takes it. The database from the last call
 * is stored at the end for the next comparison.
 */
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process.BimModelChecker;
using Welletec.Pilot.BimServer.Process.BimServerManager;
using Welletec.Pilot.BimServer.Process.CollisionDetector;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.ProcessingQueue;
using Welletec.Pilot.BimServer.Process.SolidStorage;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.BimUtils.SettingsData;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;
using System;
using System.IO;

namespace Welletec.Pilot.BimServer.Process;

internal class ServerStorageProcessingContext : IProcessingContext
{
    private readonly ILog _logger;
    private readonly Guid _instanceId = Guid.NewGuid();
    private DDatabaseInfo _currentDatabase;
    
    private ServerOperationDatabase _operationsDatabase;

    public ServerStorageProcessingContext(ILog logger)
    {
        _logger = logger;
    }
        
    public ProcessingThreadQueue ProcessingQueue { get; private set; }
    public CollisionDetectorQueue CollisionDetectorQueue {get; private set;}
    public BimModelCheckerQueue BimModelCheckerQueue { get; private set; }

    public void Initialize(DDatabaseInfo dDatabaseInfo, ServiceSettings serviceSettings, IDataSource dataSource, IFileStorage fileStorage, ICoordinationModelService coordinationModelService,
        IBimOperationsCallback bimOperationsCallback, IExternalTasksAsyncApi externalTasksAsyncApi)
    {
        if (_currentDatabase == null ||
            dDatabaseInfo.DatabaseId != _currentDatabase.DatabaseId ||
            OperationsManager == null)
        {
            // The journal file sits in a directory chosen by database id, so each database gets
            // its own operations database.
            var operationsDbPath = Path.Combine(ProcessUtils.Instance.GetBimServerDatabaseDirectory(dDatabaseInfo.DatabaseId), "pbimjournal.dbp");
            _operationsDatabase = new ServerOperationDatabase(operationsDbPath, externalTasksAsyncApi, serviceSettings.RabbitMqConnectionParams);
            OperationsManager = new ServerOperationsManager(_operationsDatabase, bimOperationsCallback);
        }

        // Besides the usual triggers, the queue is rebuilt when the settings ask for 0 (Auto)
        // threads and the running queue has neither 0 nor Environment.ProcessorCount threads. For
        // example, a 4-thread queue on an 8-core machine is rebuilt after the count is set to 0,
        // while a change from 4 to 6 alone does not rebuild it here.
        if (_currentDatabase == null ||
            dDatabaseInfo.DatabaseId != _currentDatabase.DatabaseId ||
            ProcessingQueue == null ||
            (ProcessingQueue.ThreadCount != serviceSettings.ThreadsCount && serviceSettings.ThreadsCount == 0 && ProcessingQueue.ThreadCount != Environment.ProcessorCount)
            )
        {
            ProcessingQueue = new ProcessingThreadQueue(serviceSettings.ThreadsCount, _logger, OperationsManager);
        }

        // Same rule as the processing queue, with CollisionDetectorQueueConst.DefaultThreadCount
        // as the Auto value. The detector and its solid storage factory are built new with each
        // new queue.
        if (_currentDatabase == null ||
            dDatabaseInfo.DatabaseId != _currentDatabase.DatabaseId ||
            CollisionDetectorQueue == null ||
            (CollisionDetectorQueue.ThreadsCount != serviceSettings.CollisionDetectorThreadsCount && serviceSettings.CollisionDetectorThreadsCount == 0 && CollisionDetectorQueue.ThreadsCount != CollisionDetectorQueueConst.DefaultThreadCount)
            )
        {
            var bimSolidStorageFactory = new BimSolidStorageFactory(dataSource, fileStorage, true, _logger);
            var collisionsDetector = new CollisionDetector.CollisionDetector(dataSource, OperationsManager, bimSolidStorageFactory, fileStorage, coordinationModelService, BimCollisionsDatabaseMergerFactory.GetInstance());
            CollisionDetectorQueue = new CollisionDetectorQueue(collisionsDetector, serviceSettings.CollisionDetectorThreadsCount, _logger, OperationsManager);
        }

        // This queue has no thread-count condition, so a changed BimModelCheckerThreadsCount takes
        // effect only after a database change or after Dispose.
        if (_currentDatabase == null ||
            dDatabaseInfo.DatabaseId != _currentDatabase.DatabaseId ||
            BimModelCheckerQueue == null)
        {
            var bimModelCheckerCore = new BimModelCheckerCore(dataSource, OperationsManager, fileStorage, coordinationModelService, BimCollisionsDatabaseMergerFactory.GetInstance());
            BimModelCheckerQueue = new BimModelCheckerQueue(bimModelCheckerCore, serviceSettings.BimModelCheckerThreadsCount, _logger, OperationsManager);
        }

        // Stored last, so the checks above always compare against the database from the previous
        // call.
        _currentDatabase = dDatabaseInfo;
    }
        

    public ServerOperationsManager OperationsManager { get; private set; }

    /// <summary>
    /// The model-check queue is disposed and cleared here, so the next Initialize rebuilds it.
    /// </summary>
    public void Dispose()
    {
        // Every component is cleared, so each null check in Initialize is true on the next call
        // and everything is rebuilt; _currentDatabase is kept.
        ProcessingQueue?.Dispose();
        ProcessingQueue = null;
        // The operations manager is dropped together with the journal database it writes to.
        _operationsDatabase?.Dispose();
        OperationsManager = null;
        CollisionDetectorQueue?.Dispose();
        CollisionDetectorQueue = null;
        BimModelCheckerQueue?.Dispose();
        BimModelCheckerQueue = null;
    }
}
