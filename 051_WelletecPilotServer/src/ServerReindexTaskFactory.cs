using System;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Core.Search;
using log4net;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Runs at most one reindex at a time; a request made while one is running is dropped, not
    /// queued.
    /// </summary>
    internal class ServerReindexTaskFactory : IReindexTaskFactory, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ServerReindexTaskFactory));
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly object _locker = new object();
        private Task _indexingTask = Task.CompletedTask;

        public CancellationToken CancellationToken => _cts.Token;
        public Task RunAsync(Func<Task> func)
        {
            // After Dispose has cancelled the token, new runs throw here instead of being
            // scheduled.
            _cts.Token.ThrowIfCancellationRequested();
            lock (_locker)
            {
                if (!_indexingTask.IsCompleted)
                {
                    Logger.Info("Database is already indexing...");
                    return Task.CompletedTask;
                }

                // Chaining onto the finished task keeps one task reference for Dispose and
                // WaitForCompleted to wait on.
                // Unwrap makes the stored task finish when func's task finishes, not when the
                // continuation returns it.
                _indexingTask = _indexingTask.ContinueWith(t => func(),
                    _cts.Token, TaskContinuationOptions.LongRunning, TaskScheduler.Default).Unwrap();
                return _indexingTask;
            }
        }

        public void Dispose()
        {
            // Cancel only stops a run that has not started yet; an action already running is
            // waited for to the end.
            _cts.Cancel();
            try
            {
                WaitForCompleted(TimeSpan.FromMilliseconds(Timeout.Infinite));
            }
            catch (AggregateException)
            {
                // A faulted or cancelled last run still lets disposal complete.
            }
        }

        public bool WaitForCompleted(TimeSpan timeout)
        {
            return _indexingTask.Wait(timeout);
        }
    }
}
