/*
 * Serves client requests about server operations by delegating to the operations manager, the
 * rebuild manager, the processing queue and two processing components. Cancellation is routed by
 * the stored operation's kind. Repeating an operation looks up its IFC object and starts a rebuild
 * under a new operation id. The version is read from the executing assembly.
 */
using Welletec.Pilot.BimConverters.Core.ServerOperations;
using Welletec.Pilot.BimServer.Process.ProcessingQueue;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Welletec.Pilot.BimUtils.CollisionDetector;
using Welletec.Pilot.BimUtils.BimModelChecker;

namespace Welletec.Pilot.BimServer.Process.BimServerManager
{
    class BimServerManager : IBimOperationsManager
    {
        private readonly IServerOperationsManager _operationsManager;
        private readonly IRebuildManager _rebuildManager;
        private readonly IProcessingQueue _processingQueue;
        private readonly ICollisionDetector _collisionDetector;
        private readonly IBimModelChecker _bimModelChecker;

        public BimServerManager(IServerOperationsManager operationsManager,
            IRebuildManager rebuildManager,
            IProcessingQueue processingQueue, ICollisionDetector collisionDetector, IBimModelChecker bimModelChecker)
        {
            _operationsManager = operationsManager;
            _rebuildManager = rebuildManager;
            _processingQueue = processingQueue;
            _collisionDetector = collisionDetector;
            _bimModelChecker = bimModelChecker;
        }
        public Task<string> GetVersion()
        {
            // Reports the version of the assembly that contains this class, formatted as four
            // dot-separated parts such as 1.2.0.0.
            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            return Task.FromResult(version);
        }

        public async Task<IReadOnlyList<ServerOperation>> GetRecentServerOperationsAsync(int limit, int offset)
        {
            return await _operationsManager.GetRecentServerOperationsAsync(limit, offset);
        }

        public Task<ServerOperation> GetOperation(Guid operationId)
        {
            return Task.FromResult(_operationsManager.GetOperation(operationId));
        }

        public Task RequestCancelProcessing(Guid operationId)
        {
            // CancelProcessing runs synchronously, and Task.FromResult only wraps its null return
            // so the method fits the task-returning interface.
            return Task.FromResult(CancelProcessing(operationId));
        }
        private object CancelProcessing(Guid operationId)
        {
            var serverOperation = _operationsManager.GetOperation(operationId);
            // The null-conditional sends an unknown id, whose operation is null, to the default
            // branch, which asks the processing queue to dequeue that id.
            switch (serverOperation?.Kind)
            {
                case ServerOperationKind.MeshProcessing:
                    _collisionDetector.RequestCancelProcessing(operationId);
                    break;
                case ServerOperationKind.ModelChecker:
                    _bimModelChecker.RequestCancelProcessing(operationId);
                    break;
                default:
                    _processingQueue.Dequeue(operationId);
                    break;
            }
            return null;
        }

        public async Task RequestRepeatProcessing(Guid operationId)
        {
            // This overload generates a fresh id for the rebuilt operation.
            await RequestRepeatProcessing(operationId, Guid.NewGuid());
        }

        public async Task RequestRepeatProcessing(Guid operationId, Guid newOperationId)
        {
            // The rebuild targets the original operation's IFC object, and the new id is passed on
            // as the id of the rebuild task.
            var operation = _operationsManager.GetOperation(operationId);
            await _rebuildManager.RebuildAsync(operation.IfcObjectId, newOperationId);
        }
    }
}
