/*
 * Holds one WPF Dispatcher in a static field shared by every instance and runs actions on its
 * thread. Check throws unless the caller is on that dispatcher's thread.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace Welletec.Pilot.Common
{
    public class DispatcherHolder : IDispatcherHolder
    {
        private static Dispatcher _dispatcher;

        public static Dispatcher Dispatcher
        {
            get { return _dispatcher; }
            set
            {
                // A later set is ignored while a dispatcher is held, so the first one stays until
                // NullDispathcer clears it.
                if (_dispatcher == null)
                {
                    _dispatcher = value;
                }
            }
        }

        public static void NullDispathcer()
        {
            _dispatcher = null;
        }

        public static void Check()
        {
            if (!Thread.CurrentThread.Equals(_dispatcher.Thread))
            {
                throw new InvalidOperationException("Projection Repository can use only UI Thread");
            }
        }

        public void RunSync(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            // Blocks the caller until the action has run on the dispatcher thread.
            Dispatcher.Invoke(priority, action);
        }

        public void BeginInvoke(Action action)
        {
            // Queues the action and returns without waiting.
            Dispatcher.BeginInvoke(action);
        }
    }
}
