/*
 * Works like the plain notifier but for IResultListener. Weak references to listeners are kept for
 * each object id, and a LoadResultKind is handed unchanged to every notified listener together
 * with the whole batch. Notify collects live listeners under the read lock, invokes them through
 * the dispatching base class after releasing it, then removes references to collected listeners
 * under the write lock. Subscribe, Unsubscribe and UnsubscribeAll also take the write lock, and no
 * subscription keeps a listener alive.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Welletec.Pilot.ProjectionsRepository
{
    internal class NotifierResultEx<T> : DispatchingNotifier
    {
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        private readonly Dictionary<Guid, List<WeakReference>> _listeners = new Dictionary<Guid, List<WeakReference>>();
        /// <summary>
        /// Reference equality here means a listener reached through several ids of one batch goes
        /// into the set, and is notified, only once.
        /// </summary>
        private static readonly ReferenceEqualityComparer<IResultListener<T>> _comparer = new ReferenceEqualityComparer<IResultListener<T>>();

        public void Subscribe(Guid id, IResultListener<T> listener)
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

                // A listener already present for this id, by identity, is not added again.
                // Repeated subscriptions therefore leave one entry.
                if (!objListeners.Exists(x => ReferenceEquals(listener, x.Target)))
                    objListeners.Add(reference);
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public void Unsubscribe(Guid id, IResultListener<T> listener)
        {
            _lock.EnterWriteLock();
            try
            {
                if (_listeners.TryGetValue(id, out var objListeners))
                {
                    // Matches are copied to an array first, because removing from objListeners
                    // while the Where query enumerates it would fail.
                    foreach (var reference in objListeners.Where(x => ReferenceEquals(listener, x.Target)).ToArray())
                    {
                        if (objListeners.Remove(reference))
                        {
                            // An id whose list becomes empty is removed, so it no longer appears
                            // in the map.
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

        public void Notify(IEnumerable<T> objects, Func<T, Guid> getId, LoadResultKind resultKind)
        {
            // The objects are materialised once, so the id scan and every listener use the same
            // list.
            var objectList = objects.ToList();
            var staleReferences = InnerNotify(getId, objectList, resultKind);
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
                        // This can return false when the reference is already gone, for example
                        // when one id occurred twice in the batch and its stale reference was
                        // recorded twice.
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

        private IList<(Guid, WeakReference)> InnerNotify(Func<T, Guid> getId, List<T> objectList, LoadResultKind resultKind)
        {
            var listeners = new HashSet<IResultListener<T>>(_comparer);
            var staleReferences = new List<(Guid, WeakReference)>();
            _lock.EnterReadLock();
            try
            {
                foreach (var obj in objectList)
                {
                    var id = getId(obj);
                    if (_listeners.TryGetValue(id, out var objListeners))
                    {
                        foreach (WeakReference wr in objListeners)
                        {
                            var listener = wr.Target;
                            // A collected listener is recorded for removal after the read lock
                            // ends, since the map cannot be changed while it is being read.
                            if (listener == null)
                                staleReferences.Add((id, wr));
                            else
                                listeners.Add((IResultListener<T>)listener);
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
                // Every listener gets the whole batch and the same resultKind. Example: with
                // objects A and B and a listener subscribed to B only, that listener receives A
                // and B together.
                AsDispatching(listener, () => listener.Notify(objectList, resultKind));
            }

            return staleReferences;
        }

        public void UnsubscribeAll()
        {
            _lock.EnterWriteLock();
            try
            {
                // Removes all subscriptions for every id in one step under the write lock.
                _listeners.Clear();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }
    }
}
