/*
 * Fans connection-lost and connection-restored events out to every subscribed listener, acting as
 * one listener itself. Subscribe and Unsubscribe change a shared list under a lock; the event
 * methods copy the list under that lock, then call listeners outside it in subscription order.
 */
using System.Collections.Generic;

namespace Welletec.Pilot.RedisConnector
{
    public class RedisConnectionListenerWrapper : IRedisConnectionListener, IRedisConnectionStateProvider
    {
        private readonly List<IRedisConnectionListener> _listeners = new List<IRedisConnectionListener>();
        /// <summary>
        /// Guards _listeners; no callback runs while it is held.
        /// </summary>
        private readonly object _locker = new object();

        /// <summary>
        /// Callbacks run on a snapshot of the list, so a listener may subscribe or unsubscribe from
        /// its callback; the change applies from the next event.
        /// </summary>
        public void OnConnectionLost()
        {
            IRedisConnectionListener[] listeners;
            lock (_locker)
            {
                listeners = _listeners.ToArray();
            }

            foreach (var listener in listeners)
            {
                listener.OnConnectionLost();
            }
        }

        public void OnConnectionRestored()
        {
            IRedisConnectionListener[] listeners;
            lock (_locker)
            {
                listeners = _listeners.ToArray();
            }

            foreach (var listener in listeners)
            {
                listener.OnConnectionRestored();
            }
        }

        /// <summary>
        /// Duplicates are kept: a listener subscribed twice is called twice per event.
        /// </summary>
        public void Subscribe(IRedisConnectionListener listener)
        {
            lock (_locker)
            {
                _listeners.Add(listener);
            }
        }

        /// <summary>
        /// Removes only the first matching entry; an absent listener is ignored.
        /// </summary>
        public void Unsubscribe(IRedisConnectionListener listener)
        {
            lock (_locker)
            {
                _listeners.Remove(listener);
            }
        }
    }
}
