/*
 * Wraps a WPF Dispatcher behind IDispatcher so callers can queue actions onto that dispatcher's
 * thread.
 */
using System;
using System.Windows.Threading;

namespace Welletec.Pilot.MyAdmin
{
    public class AdminContextDispatcher : IDispatcher
    {
        private readonly Dispatcher _dispatcher;

        public AdminContextDispatcher(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        }

        public void BeginInvoke(Action action)
        {
            // Queues the action and returns without waiting for it to run.
            _dispatcher.BeginInvoke(action);
        }
    }
}
