/*
 * Fans one connection-lost notification out to a list of registered listeners. The list is locked
 * on every add, remove and broadcast, and the broadcast calls each listener while still holding
 * that lock.
 */
using System.Collections.Generic;
using Welletec.Pilot.Transport;
using Welletec.Pilot.Server.Api;

namespace Welletec.Pilot.LocalStorage
{
    internal class ConnectionLostListenerAggregator : IConnectionLostListener
    {
        private readonly List<IConnectionLostListener> _listeners = new List<IConnectionLostListener>();

        public void ConnectionLost(System.Exception ex = null)
        {
            lock (_listeners)
            {
                foreach (var listener in _listeners)
                {
                    listener.ConnectionLost(ex);
                }
            }
        }

        public void AddListener(IConnectionLostListener listener)
        {
            lock (_listeners)
            {
                // Inserting at the front means the most recently added listener is notified first.
                // In Context, the remote messages builder therefore hears of a lost connection
                // before the remote storage wrapper.
                _listeners.Insert(0, listener);
            }
        }

        public void RemoveListener(IConnectionLostListener listener)
        {
            lock (_listeners)
            {
                _listeners.Remove(listener);
            }
        }
    }
}
