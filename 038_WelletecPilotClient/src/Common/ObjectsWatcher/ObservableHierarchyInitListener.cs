using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.Common.ObjectsWatcher
{
    /// <summary>
    /// Tells when a watched folder and everything below it has loaded. The folder registers the
    /// children it loads; each loaded leaf, unknown child or fully loaded subfolder (through the
    /// subfolder's own listener, chained to this one) is checked off. AllDescendantsLoaded is raised
    /// once, when nothing is left, and the parent listener is then told this folder is done.
    /// </summary>
    internal class ObservableHierarchyInitListener
    {
        private readonly Guid _id;
        private readonly ObservableHierarchyInitListener _parent;
        private readonly HashSet<Guid> _childrenToLoad = new HashSet<Guid>();
        private bool _allLoaded;

        public ObservableHierarchyInitListener(Guid id, ObservableHierarchyInitListener parent = null)
        {
            _id = id;
            _parent = parent;
        }

        public event EventHandler AllDescendantsLoaded;

        public void AddChildrenToLoad(IEnumerable<Guid> childrenIds)
        {
            _childrenToLoad.UnionWith(childrenIds);
        }

        public void CheckAllDescendantsLoaded(Guid loadedId)
        {
            _childrenToLoad.Remove(loadedId);
            CheckAllDescendantsLoaded();
        }

        public void CheckAllDescendantsLoaded()
        {
            if (_allLoaded || _childrenToLoad.Count != 0)
                return;

            _allLoaded = true;
            AllDescendantsLoaded?.Invoke(this, EventArgs.Empty);
            _parent?.CheckAllDescendantsLoaded(_id);
        }
    }
}
