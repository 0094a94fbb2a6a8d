/*
 * Adapts a typed EventHandler to IWeakEventListener so it can be registered with a WPF
 * WeakEventManager. ReceiveWeakEvent calls the handler and returns true only when the arguments
 * are a TEventArgs; otherwise it returns false without calling it.
 */
using System;
using System.Windows;

namespace Welletec.Pilot.Theme.Tools
{
    public class WeakEventListener<TEventArgs> : IWeakEventListener
        where TEventArgs : EventArgs
    {
        /// <summary>
        /// Held strongly, so anything the delegate captures lives as long as this listener.
        /// </summary>
        private readonly EventHandler<TEventArgs> _handler;

        public WeakEventListener(EventHandler<TEventArgs> handler)
        {
            _handler = handler;
        }

        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            var arguments = e as TEventArgs;
            if (arguments == null) return false;
            _handler(sender, arguments);
            return true;
        }
    }
}
