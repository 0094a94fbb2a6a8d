/*
 * Keeps weak references to subscribed listeners and passes each batch of items to every live
 * listener. Subscribe, Unsubscribe and UnsubscribeAll change the list under the write lock. Notify
 * copies the live listeners under the read lock, then calls each one outside the lock through the
 * inherited AsDispatching, and finally drops references whose targets were collected. Because
 * listeners are held weakly, a subscriber with no other references stops being notified without
 * unsubscribing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Core
{
    public class PersonNotifierRegistry<T> : DispatchingNotifier
    {
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        /// <summary>
        /// Weak entries do not keep listeners alive; entries whose targets were collected are
        /// removed lazily by Notify.
        /// </summary>
        private readonly List<WeakReference> _listeners = new List<WeakReference>();

        public void Subscribe(IListener<T> listener)
        {
            _lock.EnterWriteLock();
            try
            {
                _listeners.Add(new WeakReference(listener));
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void Unsubscribe(IListener<T> listener)
        {
            _lock.EnterWriteLock();
            try
            {
                // Removes every entry that points at this instance, so a listener subscribed twice
                // is fully removed by one call.
                _listeners.RemoveAll(x => listener == x.Target);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void Notify(IEnumerable<T> e)
        {
            var staleReferences = NotifyInternal(e);
            ClearReferences(staleReferences);
        }

        private IList<WeakReference> NotifyInternal(IEnumerable<T> e)
        {
            // Compares by reference, so a listener subscribed twice appears once here and is
            // notified once per batch.
            var listeners = new HashSet<IListener<T>>(_comparer);
            var staleReferences = new List<WeakReference>();

            _lock.EnterReadLock();
            try
            {
                foreach (var reference in _listeners.ToArray())
                {
                    // A collected target reads as null, fails the pattern and is queued for
                    // removal after the notifications.
                    if (reference.Target is IListener<T> listener)
                        listeners.Add(listener);
                    else
                        staleReferences.Add(reference);
                }
            }
            finally
            {
                _lock.ExitReadLock();
            }

            foreach (var listener in listeners)
                AsDispatching(listener, () => listener.Notify(e));

            return staleReferences;
        }

        private void ClearReferences(IList<WeakReference> staleReferences)
        {
            if (!staleReferences.Any())
                return;

            _lock.EnterWriteLock();
            try
            {
                foreach (var reference in staleReferences)
                    _listeners.Remove(reference);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void UnsubscribeAll()
        {
            _lock.EnterWriteLock();
            try
            {
                _listeners.Clear();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        private static readonly ReferenceEqualityComparer<IListener<T>> _comparer = new ReferenceEqualityComparer<IListener<T>>();
    }
}
