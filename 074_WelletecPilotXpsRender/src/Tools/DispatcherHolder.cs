/*
 * Holds one process-wide Dispatcher that can be assigned only once, and lets callers assert they
 * are running on that dispatcher's thread.
 */
using System;
using System.Windows.Threading;

namespace Welletec.Pilot.XpsRender.Tools
{
    public class DispatcherHolder
    {
        private static Dispatcher _dispatcher;

        public static Dispatcher Dispatcher
        {
            get { return _dispatcher; }
            set
            {
                // Assignments after the first non-null value are ignored.
                if (_dispatcher == null)
                    _dispatcher = value;
            }
        }

        public static void Check()
        {
            // Before a dispatcher is assigned this dereferences null and throws.
            if (!System.Threading.Thread.CurrentThread.Equals(_dispatcher.Thread))
                throw new InvalidOperationException("Projection Repository can use only UI Thread");
        }
    }
}
