/*
 * Runs BIM model checks for journals on a pool of worker threads. CheckModel skips a journal with
 * a check already queued or running. Otherwise it creates an operation record, tells the checker
 * core it was created and queued, then enqueues a job that runs the core's check. Cancellation and
 * disposal go to the queue.
 */
using System;
using Welletec.Pilot.BimServer.Process.BimServerManager;
using Welletec.Pilot.BimServer.Process.ProcessingQueue;
using Welletec.Pilot.BimUtils.BimModelChecker;
using log4net;

namespace Welletec.Pilot.BimServer.Process.BimModelChecker
{
    internal class BimModelCheckerQueue : IBimModelChecker
    {
        private readonly IBimModelCheckerCore _detector;
        private readonly ILog _logger;
        private readonly IServerOperationsManager _operationsManager;
        private readonly ProcessingThreadQueue _queue;

        public BimModelCheckerQueue(IBimModelCheckerCore detector, int threadCount, ILog logger, IServerOperationsManager operationsManager)
        {
            _detector = detector;
            _logger = logger;
            _operationsManager = operationsManager;

            // Only zero means the default thread count; any other value, negative included, is
            // passed on unchanged.
            if (threadCount == 0)
                threadCount = BimModelCheckQueueConst.DefaultThreadCount;

            _queue = new ProcessingThreadQueue(threadCount, logger, operationsManager);
        }

        public int ThreadsCount => _queue.ThreadCount;

        public void CheckModel(Guid objectId, int startedByUserId, Guid operationId)
        {
            var processType = ProcessType.BimModelCheck;
            if (_queue.HasQueuedOrRunningOperation(objectId, objectId, processType))
            {
                _logger.Info($"Bim model check for this journal (journalId: {objectId}) is canceled because there is same operation (queued or running) already");
                return;
            }

            var operationBuilder = _operationsManager.CreateOperation(operationId, startedByUserId, null, objectId, processType);
            operationBuilder.SetSettingsSource(objectId);

            _detector.OnCheckerOperationCreated(objectId, operationBuilder);

            // Blocks until the queued notification finishes, so the core sees the queued state
            // before any worker can start the check.
            _detector.OnCheckerOperationQueuedAsync(objectId, operationBuilder).Wait();

            // Wait(token) stops the worker waiting when the token is cancelled. The check task
            // itself does not receive the token.
            _queue.Enqueue(objectId, objectId, operationBuilder.GetOperationId(), processType, 
                token => { _detector.CheckModelAsync(objectId, operationBuilder).Wait(token); }, DateTime.MinValue);
        }

        public void RequestCancelProcessing(Guid operationId)
        {
            // Cancels by operation id.
            _queue.Dequeue(operationId);
        }

        public void Dispose()
        {
            _queue?.Dispose();
        }
    }
}
