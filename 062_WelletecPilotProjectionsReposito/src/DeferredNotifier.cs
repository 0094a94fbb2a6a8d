using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.ProjectionsRepository
{
    /// <summary>
    /// Notifies its listeners like PersonNotifierRegistry; items notified while nobody listens are
    /// kept and handed to the next listener that subscribes, so none are lost.
    /// </summary>
    public class DeferredNotifier<T> : DispatchingNotifier
    {
        private readonly object _lock = new object();
        private readonly List<System.WeakReference<IListener<T>>> _listeners = new List<System.WeakReference<IListener<T>>>();
        private readonly List<T> _deferred = new List<T>();

        public void Subscribe(IListener<T> listener)
        {
            T[] deferred;
            lock (_lock)
            {
                _listeners.Add(new System.WeakReference<IListener<T>>(listener));
                deferred = _deferred.ToArray();
                _deferred.Clear();
            }

            if (deferred.Length != 0)
                AsDispatching(listener, () => listener.Notify(deferred));
        }

        public void Unsubscribe(IListener<T> listener)
        {
            lock (_lock)
            {
                _listeners.RemoveAll(x => !x.TryGetTarget(out var target) || ReferenceEquals(target, listener));
            }
        }

        public void UnsubscribeAll()
        {
            lock (_lock)
            {
                _listeners.Clear();
                _deferred.Clear();
            }
        }

        public void Notify(IEnumerable<T> items)
        {
            var list = items.ToList();
            var listeners = new HashSet<IListener<T>>(_comparer);
            lock (_lock)
            {
                _listeners.RemoveAll(x => !x.TryGetTarget(out _));
                foreach (var reference in _listeners)
                {
                    if (reference.TryGetTarget(out var listener))
                        listeners.Add(listener);
                }

                if (listeners.Count == 0)
                {
                    _deferred.AddRange(list);
                    return;
                }
            }

            foreach (var listener in listeners)
                AsDispatching(listener, () => listener.Notify(list));
        }

        private static readonly ReferenceEqualityComparer<IListener<T>> _comparer = new ReferenceEqualityComparer<IListener<T>>();
    }
}
