/*
 * Passes an exception to the registered listeners one at a time, newest first, and reports whether
 * any of them handled it. The list is guarded by locking on the list itself, and the lock is held
 * while listeners run.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.ProjectionsRepository
{
    public class ExceptionListenerAggregator : IExceptionListener
    {
        public bool HandleError(Exception ex)
        {
            lock (_listeners)
            {
                foreach (var listener in _listeners)
                {
                    // The first listener that returns true ends the walk, so later listeners never
                    // see the exception. With no listeners the result is false.
                    if (listener.HandleError(ex))
                        return true;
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
