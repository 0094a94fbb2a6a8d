/*
 * Chains exception listeners so that an error is offered to them one at a time, newest first,
 * until one reports it handled. Adding, removing and handling all lock the same list.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client.Data
{
    internal class ExceptionListenerAggregator : IExceptionListener
    {
        public bool HandleError(Exception ex)
        {
            lock (_listeners)
            {
                foreach (var listener in _listeners)
                {
                    // The first listener that returns true ends the search; false comes back only
                    // if no listener claims the error.
                    if (listener.HandleError(ex))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void AddListener(IExceptionListener listener)
        {
            lock (_listeners)
            {
                // Inserting at index 0 makes the most recently added listener the first one asked.
                _listeners.Insert(0, listener);
            }
        }

        public void RemoveListener(IExceptionListener listener)
        {
            lock (_listeners)
            {
                _listeners.Remove(listener);
            }
        }

        private readonly List<IExceptionListener> _listeners = new List<IExceptionListener>();
    }
}
