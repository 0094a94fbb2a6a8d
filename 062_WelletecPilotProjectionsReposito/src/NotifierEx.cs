/*
 * Keeps weak references to listeners for each object id. When objects are reported, each live
 * listener subscribed to any of their ids is called once with the whole batch through the
 * dispatching base class. Subscriptions do not keep listeners alive. References whose targets were
 * collected are found during notification and removed afterwards. A ReaderWriterLockSlim guards
 * the map: collecting listeners takes the read lock, changes take the write lock, and listeners
 * are invoked only after the read lock is released.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Welletec.Pilot.ProjectionsRepository
{
    internal class NotifierEx<T> : DispatchingNotifier
    {
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        private readonly Dictionary<Guid, List<WeakReference>> _listeners = new Dictionary<Guid, List<WeakReference>>();
        /// <summary>
        /// Compares listeners by reference, so a listener subscribed to several ids in one batch is
        /// notified only once.
        /// </summary>
        private static readonly ReferenceEqualityComparer<IListener<T>> _comparer = new ReferenceEqualityComparer<IListener<T>>();

        public void Subscribe(Guid id, IListener<T> listener)
        {
            _lock.EnterWriteLock();
            try
            {
                var reference = new WeakReference(listener);
                if (!_listeners.TryGetValue(id, out var objListeners))
                {
                    objListeners = new List<WeakReference>();
                    _listeners[id] = objListeners;
                }

                // Duplicates are checked by reference identity, so subscribing the same listener
                // twice to one id keeps a single entry.
                if (!objListeners.Exists(x => ReferenceEquals(listener, x.Target)))
                    objListeners.Add(reference);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void Unsubscribe(Guid id, IListener<T> listener)
        {
            _lock.EnterWriteLock();
            try
            {
                if (_listeners.TryGetValue(id, out var objListeners))
                {
                    foreach (var reference in objListeners.Where(x => ReferenceEquals(listener, x.Target)).ToArray())
                    {
                        // When the last reference for the id is removed, the key is dropped so the
                        // map holds no empty lists.
                        if (objListeners.Remove(reference))
                        {
                            if (!objListeners.Any())
                            {
                                _listeners.Remove(id);
                            }
                        }
                    }
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void Notify(IEnumerable<T> objects, Func<T, Guid> getId)
        {
            // The objects are materialised once, so the same list is both scanned for ids and
            // handed to every listener.
            var objectList = objects.ToList();
            var staleReferences = InnerNotify(getId, objectList);
            ClearReferences(staleReferences);
        }

        private void ClearReferences(IList<(Guid id, WeakReference reference)> staleReferences)
        {
            if (!staleReferences.Any())
                return;

            _lock.EnterWriteLock();
            try
            {
                foreach (var (id, reference) in staleReferences)
                {
                    if (_listeners.TryGetValue(id, out var listeners))
                    {
                        // Remove can return false if Unsubscribe or another cleanup already took
                        // the reference, or if the same id appeared twice in the batch. In those
                        // cases nothing more happens.
                        if (listeners.Remove(reference))
                        {
                            if (!listeners.Any())
                                _listeners.Remove(id);
                        }
                    }
                }
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        private IList<(Guid, WeakReference)> InnerNotify(Func<T, Guid> getId, List<T> objectList)
        {
            var listeners = new HashSet<IListener<T>>(_comparer);
            var staleReferences = new List<(Guid, WeakReference)>();
            _lock.EnterReadLock();
            try
            {
                foreach (var obj in objectList)
                {
                    var id = getId(obj);
                    if (_listeners.TryGetValue(id, out var objListeners))
                    {
                        foreach (var wr in objListeners)
                        {
                            var listener = wr.Target;
                            // A null Target means the listener was collected. The pair is only
                            // recorded here and removed later by ClearReferences, because the list
                            // is being enumerated under the read lock.
                            if (listener == null)
                                staleReferences.Add((id, wr));
                            else
                                listeners.Add((IListener<T>)listener);
                        }
                    }
                }
            }
            finally
            {
                _lock.ExitReadLock();
            }

            foreach (var listener in listeners)
            {
                // Each listener receives the full object list, not just the objects carrying its
                // id. Example: with objects A and B and listener L subscribed to A only, L
                // receives both A and B.
                AsDispatching(listener, () => listener.Notify(objectList));
            }

            return staleReferences;
        }

        public void UnsubscribeAll()
        {
            _lock.EnterWriteLock();
            try
            {
                // Drops every subscription at once, so Notify reaches no one until new
                // subscriptions are made.
                _listeners.Clear();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }
    }
}
