/*
 * Queues collision detection requests for journals and runs each one through the core detector on
 * a worker of a ProcessingThreadQueue. A request is refused with Guid.Empty while the same journal
 * already has a queued or running detection. Otherwise an operation is created, and its id and
 * Queued state are stored on the journal. A closure that calls DetectCollisionsAsync is then
 * enqueued. Cancellation goes through the queue by operation id.
 */
using Welletec.Pilot.BimServer.Process.BimServerManager;
using Welletec.Pilot.BimUtils.CollisionDetector;
using log4net;

namespace Welletec.Pilot.BimServer.Process.CollisionDetector
{
    using System;
    using System.Collections.Generic;
    using Welletec.Pilot.BimServer.Process.ProcessingQueue;

    public class CollisionDetectorQueueConst
    {
        public static int DefaultThreadCount = 1;
    }

    class CollisionDetectorQueue : ICollisionDetector, IDisposable
    {
        private readonly ICollisionDetectorCore _detector;
        private readonly ILog _logger;
        private readonly IServerOperationsManager _operationsManager;

        private readonly ProcessingThreadQueue _queue;

        public CollisionDetectorQueue(ICollisionDetectorCore detector, int threadCount, ILog logger, IServerOperationsManager operationsManager)
        {
            _detector = detector;
            _logger = logger;
            _operationsManager = operationsManager;
            // Only zero falls back to the default of one worker; any other value goes to the queue
            // unchanged.
            if (threadCount == 0)
                threadCount = CollisionDetectorQueueConst.DefaultThreadCount;

            _queue = new ProcessingThreadQueue(threadCount, logger, operationsManager);
        }

        public int ThreadsCount => _queue.ThreadCount;
        
        public Guid DetectCollisions(Guid objectId, List<Guid> leftSearchSet, List<Guid> rightSearchSet, int startedByUserId)
        {
            return DetectCollisions(objectId, leftSearchSet, rightSearchSet, startedByUserId, Guid.NewGuid());
        }

        public Guid DetectCollisions(Guid objectId, List<Guid> leftSearchSet, List<Guid> rightSearchSet, int startedByUserId, Guid operationId)
        {
            const ProcessType processType = ProcessType.CollisionsDetection;
            // The journal id serves as both keys of the duplicate check, so a second request for a
            // journal with detection queued or running is refused.
            if (_queue.HasQueuedOrRunningOperation(objectId, objectId, processType))
            {
                _logger.Info($"Collision detection for this journal (journalId: {objectId}) is canceled because there is same operation (queued or running) already");
                return Guid.Empty;
            }
            var operationBuilder = _operationsManager.CreateOperation(operationId, startedByUserId, null, objectId, processType);
            operationBuilder.SetSettingsSource(objectId);
            _detector.OnDetectionOperationCreated(objectId, operationBuilder);
            // Marked Queued before enqueueing, so a worker that starts at once is not set back to
            // Queued.
            _detector.OnDetectionOperationQueuedAsync(objectId, operationBuilder).Wait();
            _queue.Enqueue(objectId, objectId, operationBuilder.GetOperationId(), processType,
                token =>
                {
                    // Wait(token) throws OperationCanceledException when the token is canceled;
                    // the token itself is not passed into detection.
                    _detector.DetectCollisionsAsync(objectId, leftSearchSet, rightSearchSet, operationBuilder).Wait(token);
                });

            // Returns the id given by the caller, which the shorter overload generates with
            // Guid.NewGuid.
            return operationId;
        }

        public void RequestCancelProcessing(Guid operationId)
        {
            _queue.Dequeue(operationId);
        }

        public void Dispose()
        {
            _queue?.Dispose();
        }
    }
}
