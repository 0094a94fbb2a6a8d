/*
 * Runs every dispatched action at once on the calling thread and ignores priority, so Invoke and
 * BeginInvoke behave the same and nothing is queued.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Provides dummy <see cref="IContextThreadDispatcher"/> implementation
    /// </summary>
    public class DummyDispatcher : IContextThreadDispatcher
    {
        public void BeginInvoke(Action action)
        {
            action();
        }

        public void BeginInvoke(Action action, int priority)
        {
            action();
        }

        public void Invoke(Action action)
        {
            action();
        }

        public void Invoke(Action action, int priority)
        {
            action();
        }

        /// <summary>
        /// The function runs synchronously, so an exception it throws reaches the caller directly
        /// rather than faulting the returned task.
        /// </summary>
        public Task<T> InvokeAsync<T>(Func<T> func, int priority)
        {
            return Task.FromResult(func());
        }

        public int ThreadId => Thread.CurrentThread.ManagedThreadId;
    }
}
