/*
 * Keeps subscribers for each annotation id and pushes batches of items to them. Each subscriber is
 * held only through a weak reference, so subscribing does not keep it alive. Subscribe and
 * Unsubscribe edit the list for one id. Notify prunes collected entries, drops the id once its
 * list is empty, and calls each live subscriber once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Common;

namespace Welletec.Pilot.Client
{
    internal class AnnotationReadHistoryNotifier<T> 
    {
        private readonly Dictionary<Guid, List<WeakReference>> _listeners = new Dictionary<Guid, List<WeakReference>>();

        public void Subscribe(Guid annotationId, IListener<T> listener)
        {
            var reference = new WeakReference(listener);
            List<WeakReference> listenerList;
            if (!_listeners.TryGetValue(annotationId, out listenerList))
            {
                listenerList = new List<WeakReference>();
                _listeners[annotationId] = listenerList;
            }
            listenerList.Add(reference);
        }

        public void Unsubscribe(Guid annotationId, IListener<T> listener)
        {
            if (_listeners.TryGetValue(annotationId, out var listenerList))
            {
                // Removes every entry that points to this exact instance, so one call fully
                // removes a listener that was subscribed twice; ToArray lets the list change while
                // the snapshot is walked.
                foreach (var wr in listenerList.Where(x => listener == x.Target).ToArray())
                    listenerList.Remove(wr);
            }
        }

        public void Notify(Guid annotationId, IEnumerable<T> e)
        {
            var list = new List<IListener<T>>();
            if (!_listeners.TryGetValue(annotationId, out var items))
                return;
            // Walks a copy, so entries for collected listeners can be removed from items mid-loop.
            foreach (var wr in items.ToArray())
            {
                var value = wr.Target as IListener<T>;
                if (value == null)
                {
                    items.Remove(wr);
                    if (items.Count == 0)
                        _listeners.Remove(annotationId);
                }
                else if (!list.Any(x => x == value))
                {
                    list.Add(value);
                }
            }
            // Live listeners are gathered into a strong list first, which keeps them alive during
            // the calls; a listener subscribed twice appears once and is notified once.
            foreach (var listener in list)
            {
                listener.Notify(e);
            }
        }
    }
}
