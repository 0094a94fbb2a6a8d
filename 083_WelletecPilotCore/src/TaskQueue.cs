/*
 * Runs queued work strictly one item at a time, in enqueue order, by chaining each item onto the
 * task of the item before it. Each item gets a token that is cancelled by either the caller's
 * token or disposal. After Dispose, new items are not run and get a completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Core
{
    public sealed class TaskQueue : ITaskQueue, IDisposable
    {
        private readonly object _locker = new object();
        private readonly CancellationTokenSource _disposeCts = new CancellationTokenSource();
        private bool _disposed = false;
        private Task _tail = Task.CompletedTask;

        public Task EnqueueAsync(Action action, CancellationToken ct) => EnqueueAsync(_ =>
        {
            action();
            return Task.CompletedTask;
        }, ct);

        public Task EnqueueAsync(Func<CancellationToken, Task> func, CancellationToken ct)
        {
            lock (_locker)
            {
                if (_disposed)
                    return Task.CompletedTask;

                var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_disposeCts.Token, ct);

                // ContinueWith with no options runs after the previous item finishes however it
                // ended, so a failed item does not block the next one. Unwrap makes the tail
                // complete only when the async body does.
                _tail = _tail.ContinueWith(async _ =>
                {
                    try
                    {
                        // An item cancelled before its turn is skipped, and its task completes
                        // normally rather than as cancelled.
                        if (!linkedCts.Token.IsCancellationRequested)
                            await func(linkedCts.Token).ConfigureAwait(false);
                    }
                    finally
                    {
                        linkedCts.Dispose();
                    }
                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default).Unwrap();

                return _tail;
            }
        }

        public void Dispose()
        {
            lock (_locker)
            {
                if (_disposed)
                    return;

                _disposed = true;
                _disposeCts.Cancel();
            }

            _disposeCts.Dispose();
        }
    }

    public static class TaskQueueExtensions
    {
        public static Task EnqueueAsync(this ITaskQueue taskQueue, Action action) => taskQueue.EnqueueAsync(action, CancellationToken.None);
    }
}
