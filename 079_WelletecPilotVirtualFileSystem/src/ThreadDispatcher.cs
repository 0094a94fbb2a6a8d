using System;
using System.Threading.Tasks;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.VirtualFileSystem
{
    class ThreadDispatcher : IContextThreadDispatcher, IDisposable
    {
        private readonly PrioritizedQueue _queue;
        private readonly int _defaultPriority;

        /// <summary>
        /// Context dispatcher backed by its own PrioritizedQueue thread, with no profiling.
        /// Priorities given by callers are negated before queueing, so the default 9 is queued as
        /// -9. Dispose ends that thread after it drains the queued work.
        /// </summary>
        public ThreadDispatcher(IExceptionListener exceptionListener, int defaultPriority = 9)
        {
            _queue = new PrioritizedQueue(exceptionListener, new DummyPrioritizedQueueProfiler());
            _defaultPriority = defaultPriority;
        }

        public void BeginInvoke(Action action)
        {
            BeginInvoke(action, _defaultPriority);
        }

        public void BeginInvoke(Action action, int priority)
        {
            _queue.BeginInvoke(action, -priority);
        }

        public void Invoke(Action action)
        {
            Invoke(action, _defaultPriority);
        }

        public void Invoke(Action action, int priority)
        {
            // Blocks until the action has run, or runs it at once when called from the queue
            // thread itself.
            _queue.Invoke(action, -priority);
        }

        public Task<T> InvokeAsync<T>(Func<T> func, int priority)
        {
            // Without RunContinuationsAsynchronously, continuations of this task may run on the
            // queue thread inside SetResult.
            var tcs = new TaskCompletionSource<T>();

            // The priority argument is ignored and the default priority is used. If func throws,
            // the task completes with that exception.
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

        public int ThreadId => _queue.ThreadId;

        public void Dispose()
        {
            _queue.Dispose();
        }
    }
}
