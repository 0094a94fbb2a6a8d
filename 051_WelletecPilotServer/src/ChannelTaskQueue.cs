/*
 * Runs queued asynchronous work items one at a time, in the order they were enqueued, on a single
 * background loop started by the constructor. EnqueueAsync writes each item, with its own
 * TaskCompletionSource, to an unbounded channel and waits on that source, so the caller resumes
 * only after its function has finished, failed or been cancelled. CloseForNewTasks stops intake
 * while the loop keeps draining items already queued. DisposeAsync cancels the loop, and any items
 * still unread are then completed as cancelled. Two interlocked counters track items waiting in
 * the channel and items running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Channels;

namespace Welletec.Pilot.Server
{
    public class ChannelTaskQueue : IChannelTaskQueue, IAsyncDisposable
    {
        readonly Channel<QueueItem> _channel;
        readonly Task _processingTask;
        private int _activeTaskCount;
        private int _pendingTaskCount;

        public bool HasPendingTasks => _activeTaskCount > 0;
        public int PendingTaskCount => _pendingTaskCount;
        public bool IsClosed => _isClosed;

        volatile bool _isClosed;
        readonly CancellationTokenSource _disposeCts = new CancellationTokenSource();
        bool _disposed;

        public ChannelTaskQueue()
        {
            // Single-reader mode fits the one processing loop; writers may be many concurrent
            // EnqueueAsync callers.
            _channel = Channel.CreateUnbounded<QueueItem>(new UnboundedChannelOptions
            {
                SingleReader = true,
                SingleWriter = false,
                AllowSynchronousContinuations = false
            });
            // The dispose token is passed in so that DisposeAsync can end the wait inside the
            // loop.
            _processingTask = Task.Run(() => ProcessQueueAsync(_disposeCts.Token));
        }

        public async Task EnqueueAsync(Func<CancellationToken, Task> func, CancellationToken ct)
        {
            if (_disposed) throw new ObjectDisposedException("Channel task queue");
            if (_isClosed)
            {
                throw new InvalidOperationException("Queue is closed and does not accept new tasks");
            }

            // Asynchronous continuations keep the caller's code from running inline on the
            // processing loop when the item completes.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var item = new QueueItem(func, tcs, ct);

            // The counter is raised before the write so a reader that takes the item at once never
            // drives it below zero.
            Interlocked.Increment(ref _pendingTaskCount);

            try
            {
                // Closing can race with the _isClosed check above; a write to an already completed
                // writer throws ChannelClosedException, handled below.
                await _channel.Writer.WriteAsync(item, ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is ChannelClosedException or OperationCanceledException)
            {
                Interlocked.Decrement(ref _pendingTaskCount);
                // A closed queue is reported to the caller as InvalidOperationException rather
                // than as the channel's own exception.
                if (_isClosed)
                {
                    tcs.TrySetException(new InvalidOperationException("Queue is closed"));
                }
                else
                {
                    tcs.TrySetException(ex);
                }
            }

            // Waits for the processing loop to complete this item; an item whose write failed ends
            // here with the exception set above.
            await tcs.Task.ConfigureAwait(false);
        }

        public void CloseForNewTasks()
        {
            _isClosed = true;
            // TryComplete does not throw if the writer is already complete, so repeated calls are
            // harmless.
            _channel.Writer.TryComplete();
        }

        async Task ProcessQueueAsync(CancellationToken disposeToken)
        {
            try
            {
                // The loop ends normally once the writer is complete and every queued item has
                // been read, or by cancellation when the queue is disposed.
                while (await _channel.Reader.WaitToReadAsync(disposeToken).ConfigureAwait(false))
                {
                    // Another read could in principle win between the wait and the read, so a
                    // failed TryRead simply waits again.
                    if (!_channel.Reader.TryRead(out var item))
                        continue;

                    Interlocked.Decrement(ref _pendingTaskCount);
                    Interlocked.Increment(ref _activeTaskCount);
                    // ExecuteItemAsync catches every exception, so one failing item does not stop
                    // the loop.
                    await ExecuteItemAsync(item, disposeToken).ConfigureAwait(false);
                    Interlocked.Decrement(ref _activeTaskCount);
                }
            }
            catch (OperationCanceledException) when (disposeToken.IsCancellationRequested)
            {
                // Dispose requested
            }
            finally
            {
                // Runs on every exit path, so items left unread are still completed and no caller
                // waits forever.
                CompleteRemainingItems();
            }
        }

        async Task ExecuteItemAsync(QueueItem item, CancellationToken disposeToken)
        {
            try
            {
                // Either the caller's token or disposal cancels the running function.
                using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(
                    item.ExternalCancellationToken, disposeToken);

                await item.Function(linkedCts.Token).ConfigureAwait(false);
                item.CompletionSource.TrySetResult(true);
            }
            catch (OperationCanceledException ex)
            {
                // Propagates the token that caused the cancellation, whether it was the caller's
                // or the dispose token.
                item.CompletionSource.TrySetCanceled(ex.CancellationToken);
            }
            catch (Exception ex)
            {
                item.CompletionSource.TrySetException(ex);
            }
        }

        void CompleteRemainingItems()
        {
            while (_channel.Reader.TryRead(out var item))
            {
                Interlocked.Decrement(ref _pendingTaskCount);
                // Leftover items finish as cancelled, so their EnqueueAsync callers observe a
                // cancellation.
                item.CompletionSource.TrySetCanceled(_disposeCts.Token);
            }
        }

        public async ValueTask DisposeAsync()
        {
            if (_disposed) return;
            _disposed = true;
            _isClosed = true;

            _disposeCts.Cancel();

            if (_processingTask != null)
            {
                try
                {
                    // Waits at most three seconds for the loop to finish; a timeout or a fault
                    // from the loop is swallowed and disposal goes on.
                    await _processingTask.WaitAsync(TimeSpan.FromSeconds(3)).ConfigureAwait(false);
                }
                catch
                {
                    // ignored
                }
            }

            _disposeCts.Dispose();
            _channel.Writer.TryComplete();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Bundles the work function, the source that the enqueuing caller awaits, and that
        /// caller's cancellation token.
        /// </summary>
        readonly struct QueueItem
        {
            public readonly Func<CancellationToken, Task> Function;
            public readonly TaskCompletionSource<bool> CompletionSource;
            public readonly CancellationToken ExternalCancellationToken;

            public QueueItem(
                Func<CancellationToken, Task> function,
                TaskCompletionSource<bool> completionSource,
                CancellationToken externalCancellationToken)
            {
                Function = function;
                CompletionSource = completionSource;
                ExternalCancellationToken = externalCancellationToken;
            }
        }
    }
}
