/*
 * Runs reindex work on a long-running task with no cancellation; waiting for completion is
 * unsupported and disposing does nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Core.Search
{
    public class NoCancellationReindexTaskFactory : IReindexTaskFactory
    {
        public CancellationToken CancellationToken => CancellationToken.None;

        public Task RunAsync(Func<Task> func)
        {
            // Unwrap makes the returned task finish when func's task does, not when it merely
            // starts.
            return Task.Factory.StartNew(async () => { await func(); }, TaskCreationOptions.LongRunning).Unwrap();
        }

        public bool WaitForCompleted(TimeSpan timeout)
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
           
        }
    }
}
