using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    /// <summary>
    /// Hands the drive's item events to its listeners, held weakly: a collected one is dropped.
    /// </summary>
    public class ProjectItemStateChangedNotifier
    {
        private readonly List<WeakReference<IProjectItemStateListener>> _listeners = new List<WeakReference<IProjectItemStateListener>>();

        public void Subscribe(IProjectItemStateListener listener)
        {
            lock (_listeners)
                _listeners.Add(new WeakReference<IProjectItemStateListener>(listener));
        }

        public void Unsubscribe(IProjectItemStateListener listener)
        {
            lock (_listeners)
                _listeners.RemoveAll(x => !x.TryGetTarget(out var target) || target == listener);
        }

        public virtual void Notify(Action<IProjectItemStateListener> notification)
        {
            List<WeakReference<IProjectItemStateListener>> listeners;
            lock (_listeners)
            {
                _listeners.RemoveAll(x => !x.TryGetTarget(out _));
                listeners = _listeners.ToList();
            }
            foreach (var reference in listeners)
                if (reference.TryGetTarget(out var listener))
                    notification(listener);
        }
    }
}
