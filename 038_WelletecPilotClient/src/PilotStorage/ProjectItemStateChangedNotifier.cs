/*
 * Broadcasts item-state changes to listeners held by WeakReference, so subscribing does not keep a
 * listener alive. Entries whose target has been collected are removed during Notify.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    public class ProjectItemStateChangedNotifier
    {
        private readonly List<WeakReference> _listeners = new List<WeakReference>();

        public void Subscribe(IProjectItemStateListener listener)
        {
            _listeners.Add(new WeakReference(listener));
        }

        public void Unsubscribe(IProjectItemStateListener listener)
        {
            // Compares by reference and removes every entry for the listener, including duplicates
            // left by repeated Subscribe calls.
            _listeners.RemoveAll(x => listener == x.Target);
        }

        public virtual void Notify(Action<IProjectItemStateListener> notification)
        {
            // Iterates a copy, so removing dead entries, or a listener subscribing during a
            // callback, does not break the loop.
            foreach (var w in _listeners.ToArray())
            {
                if (w.Target is IProjectItemStateListener listener)
                {
                    notification(listener);
                }
                else
                {
                    _listeners.Remove(w);
                }
            }
        }
    }
}
