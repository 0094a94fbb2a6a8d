/*
 * Queue of cancellable actions keyed by group, item and operation id. Dequeue works by operation
 * id, and the duplicate check optionally narrows by process type and timestamp.
 */
using System;

namespace Welletec.Pilot.BimServer.Process.ProcessingQueue
{
    internal interface IProcessingQueue
    {
        void Enqueue(Guid groupId, Guid itemId, Guid operationId, ProcessType processType, Action<System.Threading.CancellationToken> action, DateTime sourceTimestamp);
        void Dequeue(Guid operationId);
        bool HasQueuedOrRunningOperation(Guid groupId, Guid itemId, ProcessType? processType = null,
            DateTime? sourceTimestamp = null);
    }
}
