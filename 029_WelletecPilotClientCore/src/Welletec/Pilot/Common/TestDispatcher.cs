/*
 * Gives tests a manually pumped dispatcher. Actions from BeginInvoke, or from the
 * SynchronizationContext it installs on the creating thread, wait in a concurrent queue until
 * DispatchAll runs them in order. Invoke runs at once on the creating thread and is queued from
 * any other. Dispose drains the queue, then rejects new work and removes the context. The
 * extensions pump the queue while waiting on a task, or block until an action has gone through it.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Welletec.Pilot.Common
{
    public class TestDispatcher : IContextThreadDispatcher, IDisposable
    {
        private readonly ConcurrentQueue<Action> _actions = new ConcurrentQueue<Action>();

        private bool _isDisposed;

        public TestDispatcher()
        {
            ThreadId = Thread.CurrentThread.ManagedThreadId;
            // Installing the context sends await continuations captured on this thread into the
            // queue, so they run only when the test pumps.
            SynchronizationContext.SetSynchronizationContext(new TestDispatcherSynchronizationContext(this));
        }

        private class TestDispatcherSynchronizationContext : SynchronizationContext
        {
            private readonly TestDispatcher _dispatcher;

            public TestDispatcherSynchronizationContext(TestDispatcher dispatcher)
            {
                _dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _dispatcher.BeginInvoke(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                // Send does not block here; it is queued exactly like Post.
                Post(d, state);
            }

            public override SynchronizationContext CreateCopy()
            {
                return new TestDispatcherSynchronizationContext(_dispatcher);
            }
        }

        public void BeginInvoke(Action action)
        {
            Enqueue(action);
        }

        public void BeginInvoke(Action action, DispatcherPriority priority)
        {
            Enqueue(action);
        }

        public void Invoke(Action action)
        {
            // From another thread the action is only queued, and Invoke returns before it runs.
            if (Thread.CurrentThread.ManagedThreadId == ThreadId)
            {
                action();
                return;
            }
            Enqueue(action);
        }

        public void Invoke(Action action, DispatcherPriority priority)
        {
            Invoke(action);
        }

        private void Enqueue(Action action)
        {
            if (_isDisposed)
                throw new ObjectDisposedException("TestDispatcher is already disposed");

            _actions.Enqueue(action);
        }

        public void DispatchAll()
        {
            Action a;
            // Actions enqueued by running actions also run in the same call, since the loop
            // continues until the queue is empty.
            while (_actions.TryDequeue(out a))
                a();
        }

        public int ThreadId { get; }

        public void Dispose()
        {
            DispatchAll();
            _isDisposed = true;
            SynchronizationContext.SetSynchronizationContext(null);
        }
    }

    public static class TestDispatcherExtensions
    {
        public static void WaitOn(this Task task, TestDispatcher dispatcher)
        {
            while (!task.IsCompleted)
            {
                dispatcher.DispatchAll();
                // Polls every 5 ms. Queued continuations run on the waiting thread, so the task
                // can complete from here.
                Thread.Sleep(5);
            }
        }

        public static void WaitForActionOnUiThread(this TestDispatcher dispatcher, Action a)
        {
            using (var ev = new AutoResetEvent(false))
            {
                // From the dispatcher's own thread the action runs inline. From any other thread
                // it is only queued, and the wait below ends once some thread calls DispatchAll.
                dispatcher.Invoke(() =>
                {
                    try
                    {
                        a();
                    }
                    finally
                    {
                        ev.Set();
                    }
                });
                while (!ev.WaitOne(1))
                    Thread.Sleep(10);
            }
        }
    }
}
