/*
 * Wraps a WPF Dispatcher behind IContextThreadDispatcher. BeginInvoke queues the work on the
 * dispatcher's thread and returns at once, and Invoke blocks the caller until the work has run
 * there. ThreadId reports the id of that thread, not the caller's.
 */
using System;
using System.Windows.Threading;

namespace Welletec.Pilot.BimViewer.Controls.Tools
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
