/*
 * Exposes a shared IPrioritizedQueue as a context thread dispatcher without owning or disposing
 * it. Calls without a priority use Priorities.Interactive as it is, while an explicit priority is
 * negated first, so 5 becomes -5.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem.Utils
{
    public class ContextThreadDispatcherAdapter : IContextThreadDispatcher
    {
        private readonly IPrioritizedQueue _queue;

        public ContextThreadDispatcherAdapter(IPrioritizedQueue queue)
        {
            _queue = queue;
        }

        public void BeginInvoke(Action action)
        {
            _queue.BeginInvoke(action, (int)Priorities.Interactive);
        }

        public void BeginInvoke(Action action, int priority)
        {
            _queue.BeginInvoke(action, -priority);
        }

        public void Invoke(Action action)
        {
            _queue.Invoke(action, (int)Priorities.Interactive);
        }

        public void Invoke(Action action, int priority)
        {
            _queue.Invoke(action, -priority);
        }

        public Task<T> InvokeAsync<T>(Func<T> func, int priority)
        {
            // Continuations of the returned task may run on the queue thread, because the source
            // is made without RunContinuationsAsynchronously.
            var tcs = new TaskCompletionSource<T>();

            // Ignores the priority argument. An exception from func faults the task.
            BeginInvoke(() =>
            {
                try
                {
                    tcs.SetResult(func());
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// Same thread id as the wrapped queue, so callers can tell whether they are already on it.
        /// </summary>
        public int ThreadId => _queue.ThreadId;
    }
}
