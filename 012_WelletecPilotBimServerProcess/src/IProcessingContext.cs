/*
 * Bundles the processing machinery behind one disposable object. It holds the general processing
 * queue, the server operations manager, and the collision-detection and model-check queues, each
 * exposed as its concrete class. Initialize hands in what these parts draw on: database info,
 * service settings, the data source, file storage, the coordination model service and two callback
 * APIs.
 */
using System;
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process.BimModelChecker;
using Welletec.Pilot.BimServer.Process.BimServerManager;
using Welletec.Pilot.BimServer.Process.BimSettings;
using Welletec.Pilot.BimServer.Process.CollisionDetector;
using Welletec.Pilot.BimServer.Process.Data;
using Welletec.Pilot.BimServer.Process.ProcessingQueue;
using Welletec.Pilot.BimUtils.SettingsData;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.BimServer.Process
{
    internal interface IProcessingContext : IDisposable
    {
        ProcessingThreadQueue ProcessingQueue { get; }
        ServerOperationsManager OperationsManager { get; }
        CollisionDetectorQueue CollisionDetectorQueue { get; }
        BimModelCheckerQueue BimModelCheckerQueue { get; }
        void Initialize(DDatabaseInfo dDatabaseInfo, ServiceSettings serviceSettings, IDataSource dataSource, IFileStorage fileStorage, 
            ICoordinationModelService coordinationModelService, IBimOperationsCallback bimOperationsCallback, IExternalTasksAsyncApi externalTasksAsyncApi);
    }
}
