/*
 * Adapts a typed EventHandler to IWeakEventListener; the manager holds this adapter only weakly,
 * so its owner must keep a reference.
 */
using System;
using System.Windows;

namespace Welletec.Pilot.Camera360.Panorama.Geometry3D.EventListeners
{
    class WeakEventListener<TEventManager, TEventArgs> : IWeakEventListener where TEventArgs : EventArgs
    {
        private readonly EventHandler<TEventArgs> _realHandler;

        public WeakEventListener(EventHandler<TEventArgs> handler)
        {
            _realHandler = handler;
        }

        /// <summary>
        /// Events from other managers return false as unhandled; args of another type arrive as
        /// null.
        /// </summary>
        bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType != typeof(TEventManager))
                return false;

            _realHandler(sender, e as TEventArgs);
            return true;
        }
    }
}
