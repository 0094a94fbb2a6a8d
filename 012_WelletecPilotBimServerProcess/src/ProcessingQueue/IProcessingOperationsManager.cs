/*
 * Tracks operations by group and item. It adds and cancels them, takes the next one for a group,
 * checks for a matching queued or running operation, and marks a group's processing complete,
 * optionally cancelling what remains.
 */
using System;
using log4net;

namespace Welletec.Pilot.BimServer.Process.ProcessingQueue
{
    internal interface IProcessingOperationsManager
    {
        void AddOperation(Guid operationId, Guid groupId, Guid itemId, ProcessType processType, Action<System.Threading.CancellationToken> action, DateTime sourceTimestamp);
        void CancelOperation(Guid operationId);

        IProcessingOperation GetNextOperation(Guid groupId);

        /// <summary>
        /// Process type, source timestamp and logger are optional and default to null.
        /// </summary>
        bool HasQueuedOrRunningOperation(Guid groupId, Guid itemId, ProcessType? processType = null, DateTime? sourceTimestamp = null, ILog logger = null);

        void OnGroupProcessingCompleted(Guid groupId, bool cancelRunningAndQueuedOperations = false);
    }
}
