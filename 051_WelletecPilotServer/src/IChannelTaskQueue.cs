/*
 * Queue of asynchronous work items that each receive a cancellation token; it can be closed to new
 * tasks, reports pending work, and is disposed asynchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    public interface IChannelTaskQueue: IAsyncDisposable
    {
        Task EnqueueAsync(Func<CancellationToken, Task> func, CancellationToken ct);
        void CloseForNewTasks();
        bool HasPendingTasks { get; }
        int PendingTaskCount { get; }
        bool IsClosed { get; }
    }
}
