/*
 * Hands changeset processing to a task queue, throwing at once if the caller's token is already
 * cancelled. Inside the queued work, the caller's token is linked with the queue's own token, so
 * the processing function sees cancellation from either.
 */
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    class ChangesetQueue : IChangesetQueue
    {
        private readonly ITaskQueue _queue = new TaskQueue();
        
        public Task EnqueueChangesetAsync(DChangesetData changesetData, Func<DChangesetData, CancellationToken, Task> processFunc, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            return _queue.EnqueueAsync(async innerCt =>
            {
                using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, innerCt);
                await processFunc(changesetData, linkedCts.Token).ConfigureAwait(false);
            }, ct);
        }
    }
}
