/*
 * Contract for running reindex work: a shared cancellation token, a way to start async work, and a
 * bounded wait for completion.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Core.Search
{
    public interface IReindexTaskFactory : IDisposable
    {
        CancellationToken CancellationToken { get; }

        Task RunAsync(Func<Task> func);

        bool WaitForCompleted(TimeSpan timeout);
    }
}
