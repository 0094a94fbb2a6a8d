/*
 * Disposable queue that takes a plain action or an async function receiving a cancellation token;
 * each enqueue returns a task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Core
{
    public interface ITaskQueue: IDisposable
    {
        Task EnqueueAsync(System.Action action, CancellationToken ct);
        Task EnqueueAsync(Func<CancellationToken, Task> func, CancellationToken ct);
    }
}
