/*
 * Adapts a PrioritizedQueue to IContextThreadDispatcher. Calls that give no priority use 9, and
 * every priority is negated before it reaches the queue.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem;

namespace Welletec.Pilot.Client
{
    class ThreadDispatcher : IContextThreadDispatcher
    {
        private readonly PrioritizedQueue _queue;

        public ThreadDispatcher(IExceptionListener exceptionListener)
        {
            _queue = new PrioritizedQueue(exceptionListener, new DummyPrioritizedQueueProfiler());
        }

        public void BeginInvoke(Action action)
        {
            BeginInvoke(action, 9);
        }

        public void BeginInvoke(Action action, int priority)
        {
            // With the default of 9, the queue receives -9. Callers' numbers therefore reach the
            // queue in reverse order.
            _queue.BeginInvoke(action, -priority);
        }

        public void Invoke(Action action)
        {
            Invoke(action, 9);
        }

        public void Invoke(Action action, int priority)
        {
            _queue.Invoke(action, -priority);
        }

        public int ThreadId => _queue.ThreadId;

        public void Dispose()
        {
           _queue.Dispose();
        }
    }
}
