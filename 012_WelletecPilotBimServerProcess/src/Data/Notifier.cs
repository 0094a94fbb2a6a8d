/*
 * Keeps weak references to listeners for each object id and calls each live listener once per
 * batch of changes. Because the references are weak, subscribing does not keep a listener alive.
 * Listeners that have been collected are pruned during Notify, and a list left empty is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.BimServer.Process.Data
{
    class Notifier
    {
        private readonly Dictionary<Guid, List<WeakReference<IObjectChangeListener>>> _listeners = new Dictionary<Guid, List<WeakReference<IObjectChangeListener>>>();

        public void Subscribe(IEnumerable<Guid> ids, IObjectChangeListener listener)
        {
            // One weak reference is shared by all ids of this call; subscribing the same listener
            // twice adds it twice.
            var wr = new WeakReference<IObjectChangeListener>(listener);
            foreach (var id in ids)
            {
                if (!_listeners.TryGetValue(id, out List<WeakReference<IObjectChangeListener>> list))
                {
                    list = new List<WeakReference<IObjectChangeListener>>();
                    _listeners[id] = list;
                }
                list.Add(wr);
            }
        }

        public void Unsubscribe(IEnumerable<Guid> ids, IObjectChangeListener listener)
        {
            foreach (var id in ids)
            {
                if (_listeners.TryGetValue(id, out List<WeakReference<IObjectChangeListener>> list))
                {
                    // Removes every entry whose live target is this listener, including
                    // duplicates; lists emptied here stay in the dictionary.
                    foreach (var l in list.Where(x => { x.TryGetTarget(out IObjectChangeListener f); return listener == f; }).ToArray())
                    {
                        list.Remove(l);
                    }
                }
            }
        }

        public void Notify(IReadOnlyCollection<Guid> ids)
        {
            var action = new List<IObjectChangeListener>();
            foreach (var id in ids)
            {
                if (_listeners.TryGetValue(id, out List<WeakReference<IObjectChangeListener>> list))
                {
                    // A copy is iterated because dead references are removed from the list inside
                    // the loop.
                    foreach (var l in list.ToArray())
                    {
                        if (!l.TryGetTarget(out IObjectChangeListener target))
                        {
                            list.Remove(l);

                            if (list.Count == 0)
                            {
                                _listeners.Remove(id);
                            }
                        }
                        else if (!action.Any(x => x == target))
                        {
                            action.Add(target);
                        }
                    }
                }
            }

            // Listeners are called only after collecting, and each one gets the full batch.
            // Example: a listener on A and B, with changes A, B and C, is called once with all
            // three ids.
            foreach (var listener in action)
            {
                listener.Notify(ids.ToArray());
            }
        }

        public void UnsubscribeAll()
        {
            _listeners.Clear();
        }
    }
}
