using System.Collections.Generic;

namespace Welletec.Pilot.RedisConnector
{
    public class RedisConnectionListenerWrapper : IRedisConnectionListener, IRedisConnectionStateProvider
    {
        private readonly List<IRedisConnectionListener> _listeners = new List<IRedisConnectionListener>();
        private readonly object _locker = new object();

        /// <summary>
        /// Callbacks run under the lock. Because the lock is re-entrant, a listener that subscribes
        /// or unsubscribes from its callback changes the list mid-loop and makes the foreach throw.
        /// </summary>
        public void OnConnectionLost()
        {
            lock (_locker)
            {
                foreach (var listener in _listeners)
                {
                    listener.OnConnectionLost();
                }
            }
        }

        public void OnConnectionRestored()
        {
            lock (_locker)
            {
                foreach (var listener in _listeners)
                {
                    listener.OnConnectionRestored();
                }
            }
        }

        /// <summary>
        /// Duplicates are kept, so a listener added twice is notified twice.
        /// </summary>
        public void Subscribe(IRedisConnectionListener listener)
        {
            lock (_locker)
            {
                _listeners.Add(listener);
            }
        }

        /// <summary>
        /// Removes only the first matching entry. Does nothing if the listener is absent.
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
