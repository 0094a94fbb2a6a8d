/*
 * Adapts a WPF Dispatcher to IContextThreadDispatcher. Each method forwards to the same-named
 * Dispatcher call: BeginInvoke queues the action asynchronously, and Invoke blocks until it has
 * run on the dispatcher's thread. ThreadId reports that thread's managed id.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace Welletec.Pilot.Common
{
    public class ContextDispatcher : IContextThreadDispatcher
    {
        private readonly Dispatcher _dispatcher;

        public ContextDispatcher(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void BeginInvoke(Action action)
        {
            _dispatcher.BeginInvoke(action);
        }

        public void BeginInvoke(Action action, DispatcherPriority priority)
        {
            _dispatcher.BeginInvoke(action, priority);
        }

        public void Invoke(Action action)
        {
            _dispatcher.Invoke(action);
        }

        public void Invoke(Action action, DispatcherPriority priority)
        {
            _dispatcher.Invoke(action, priority);
        }

        public int ThreadId => _dispatcher.Thread.ManagedThreadId;
    }
}
