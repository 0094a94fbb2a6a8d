using System;

namespace Welletec.Pilot.Common
{
    /// <summary>
    /// Base of notifiers whose listeners may ask, through IDispatchingListener, to be called on
    /// their own thread.
    /// </summary>
    public abstract class DispatchingNotifier
    {
        /// <summary>
        /// Queues the call on the listener's dispatcher; a listener without one is called at once
        /// on the notifying thread.
        /// </summary>
        protected static void AsDispatching(object listener, Action action)
        {
            var dispatcher = (listener as IDispatchingListener)?.Dispatcher;
            if (dispatcher == null)
            {
                action();
                return;
            }

            dispatcher.BeginInvoke(action);
        }
    }
}
