/*
 * Wraps one FastSmartWeakEvent<T> and serializes Add, Remove, Raise and Clear by locking on that
 * wrapped instance, so none of these calls overlap. Raise runs while the lock is held, so other
 * threads calling Add, Remove or Clear wait until it returns. The same thread may re-enter,
 * because the lock is reentrant.
 */
using System;
using JpLabs.CustomEvents.SmartWeakEvent;

namespace Welletec.Pilot.Common
{
    public class FastSmartWeakEventThreadSafe<T>
        where T : class
    {
        private readonly FastSmartWeakEvent<T> _event = new FastSmartWeakEvent<T>();

        public void Add(T eh)
        {
            lock (_event)
            {
                _event.Add(eh);
            }
        }

        public void Remove(T eh)
        {
            lock (_event)
            {
                _event.Remove(eh);
            }
        }

        public void Raise(object sender, EventArgs e)
        {
            lock (_event)
            {
                _event.Raise(sender, e);
            }
        }

        public void Clear()
        {
            lock (_event)
            {
                _event.Clear();
            }
        }
    }
}
