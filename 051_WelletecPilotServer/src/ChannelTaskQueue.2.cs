/*
 * Runs asynchronous delegates one at a time, in the order they were enqueued, on a background loop
 * that the constructor starts. EnqueueAsync wraps each delegate with a completion source, writes
 * it to an unbounded channel and then awaits that source. The caller's await therefore ends only
 * when its own delegate finishes, fails or is cancelled. ProcessQueueAsync reads the items and
 * ExecuteItemAsync runs each one with a token linked to the caller's token and the dispose token.
 * CloseForNewTasks stops intake but lets queued items run, while DisposeAsync cancels the loop and
 * cancels any items still unread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    public class ChannelTaskQueue : IChannelTaskQueue, IAsyncDisposable
    {
        private readonly Channel<QueueItem> _channel;
        private readonly Task _processingTask;
        private readonly CancellationTokenSource _disposeCts = new CancellationTokenSource();

        // Метрики
        private int _activeTaskCount = 0;
        /// <summary>
        /// Counts items written but not yet taken by the loop. It is raised before the write and
        /// lowered on a failed write, on each read and in the final drain.
        /// </summary>
        private int _pendingTaskCount = 0;
        /// <summary>
        /// Volatile because EnqueueAsync reads it on caller threads while CloseForNewTasks or
        /// DisposeAsync set it on other threads.
        /// </summary>
        private volatile bool _isClosed = false;
        private bool _disposed = false;

        public bool HasPendingTasks => _activeTaskCount > 0;
        public int PendingTaskCount => _pendingTaskCount;
        public bool IsClosed => _isClosed;

        public ChannelTaskQueue()
        {
            // Unbounded, so WriteAsync never waits for space and fails only when the writer is
            // completed or the token is cancelled. One reader matches the single processing loop.
            _channel = Channel.CreateUnbounded<QueueItem>(new UnboundedChannelOptions
            {
                SingleReader = true,
                SingleWriter = false,
                AllowSynchronousContinuations = false
            });

            _processingTask = Task.Run(() => ProcessQueueAsync(_disposeCts.Token));
        }

        public async Task EnqueueAsync(Func<CancellationToken, Task> func, CancellationToken ct)
        {
            if (_disposed)
                throw new ObjectDisposedException("Channel task queue");

            if (_isClosed)
                throw new InvalidOperationException("Queue is closed and does not accept new tasks");

            // Continuations run asynchronously so that completing this source from the processing
            // loop does not run the caller's code inline and delay the next item.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var item = new QueueItem(func, tcs, ct);

            // Увеличиваем счетчик ожидающих задач
            Interlocked.Increment(ref _pendingTaskCount);

            try
            {
                await _channel.Writer.WriteAsync(item, ct).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is ChannelClosedException || ex is OperationCanceledException)
            {
                // A rejected write never reaches the loop, so the count is undone here. A closed
                // queue surfaces as InvalidOperationException and a cancelled ct as the original
                // exception, and both are thrown by the await below.
                Interlocked.Decrement(ref _pendingTaskCount);
                if (_isClosed)
                {
                    tcs.TrySetException(new InvalidOperationException("Queue is closed"));
                }
                else
                {
                    tcs.TrySetException(ex);
                }
            }

            await tcs.Task.ConfigureAwait(false);
        }

        public void CloseForNewTasks()
        {
            _isClosed = true;
            _channel.Writer.TryComplete(null);
        }

        private async Task ProcessQueueAsync(CancellationToken disposeToken)
        {
            try
            {
                // WaitToReadAsync returns false once the writer is completed and the channel is
                // empty, so items queued before CloseForNewTasks still run before the loop ends.
                while (await _channel.Reader.WaitToReadAsync(disposeToken).ConfigureAwait(false))
                {
                    if (_channel.Reader.TryRead(out var item))
                    {
                        Interlocked.Decrement(ref _pendingTaskCount);
                        Interlocked.Increment(ref _activeTaskCount);

                        // Each item is awaited before the next read, so a later item never starts
                        // before the previous one finishes.
                        await ExecuteItemAsync(item, disposeToken).ConfigureAwait(false);

                        Interlocked.Decrement(ref _activeTaskCount);
                    }
                }
            }
            catch (OperationCanceledException) when (disposeToken.IsCancellationRequested)
            {
            }
            finally
            {
                // Runs on a normal end and on dispose cancellation alike, so no caller is left
                // awaiting an item the loop will not read.
                CompleteRemainingItems();
            }
        }

        private async Task ExecuteItemAsync(QueueItem item, CancellationToken disposeToken)
        {
            try
            {
                // Either the caller's token or disposal cancels the running delegate.
                using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(
                    item.ExternalCancellationToken, disposeToken);

                await item.Function(linkedCts.Token).ConfigureAwait(false);
                item.CompletionSource.TrySetResult(true);
            }
            catch (OperationCanceledException ex)
            {
                item.CompletionSource.TrySetCanceled(ex.CancellationToken);
            }
            catch (Exception ex)
            {
                // Other failures go only to that caller's task, and the loop continues with the
                // next item.
                item.CompletionSource.TrySetException(ex);
            }
        }

        private void CompleteRemainingItems()
        {
            while (_channel.Reader.TryRead(out var item))
            {
                Interlocked.Decrement(ref _pendingTaskCount);
                item.CompletionSource.TrySetCanceled(_disposeCts.Token);
            }
        }

        public async ValueTask DisposeAsync()
        {
            if (_disposed)
                return;

            _disposed = true;
            _isClosed = true;

            _disposeCts.Cancel();

            if (_processingTask != null)
            {
                try
                {
                    // Waits at most three seconds, and a timeout or loop failure is swallowed so
                    // that disposal still finishes.
                    await _processingTask.WaitAsync(TimeSpan.FromSeconds(3)).ConfigureAwait(false);
                }
                catch
                {
                }
            }

            _disposeCts.Dispose();
            _channel.Writer.TryComplete();

            GC.SuppressFinalize(this);
        }

        private readonly struct QueueItem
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
