/*
 * Loads a batch of objects from a projections repository and reports them to a listener as they
 * become Loaded or NonExistent. Objects not yet ready are kept in a pending set and subscribed to,
 * and each repository notification re-checks that set and reports the newly finished ones. While a
 * request is pending, the loader sits in a static per-repository table and listens for connection
 * changes. When everything is done, it unregisters; when offline with only NoData objects pending,
 * it unregisters and tells the listener to cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ClientCore
{
    public class NodeViewModelChildrenLoader : IObjectsListener
    {
        private readonly IProjectionsRepository _repository;
        private readonly IChildrenLoaderListener _listener;
        private readonly IConnectionListener _connectionListener;
        private readonly OperationPriority _priority;
        /// <summary>
        /// Holds the pending objects and uses ProjectionsIdComparer for membership.
        /// </summary>
        private readonly HashSet<IObject> _loadingObjects = new HashSet<IObject>(new ProjectionsIdComparer());
        /// <summary>
        /// Keyed weakly by repository. The sets keep pending loaders reachable as long as their
        /// repository lives, even when no caller holds the loader.
        /// </summary>
        private static readonly ConditionalWeakTable<IProjectionsRepository, HashSet<NodeViewModelChildrenLoader>> ActiveLoaders = new ConditionalWeakTable<IProjectionsRepository, HashSet<NodeViewModelChildrenLoader>>();

        /// <summary>
        /// Raised only from Notify, with the objects that finished in that round and whether
        /// nothing remains pending.
        /// </summary>
        public event Action<NodeViewModelChildrenLoader, IEnumerable<IObject>, bool> OnChildrenLoaded;

        public NodeViewModelChildrenLoader(IProjectionsRepository repository, IChildrenLoaderListener listener,
            IConnectionListener connectionListener, OperationPriority priority = OperationPriority.High)
        {
            _repository = repository;
            _listener = listener;
            _connectionListener = connectionListener;
            _priority = priority;
            _connectionListener.ConnectionStateChanged += connectionListener_ConnectionStateChanged;
        }

        public void LoadChildren(Guid child)
        {
            LoadChildren(new[] { child });
        }

        public void LoadChildren(IEnumerable<Guid> children)
        {
            TryToAddLoader();
            var objects = _repository.GetObjects(children, _priority).ToList();
            var loaded = objects.Where(o => o.DataState == DataState.Loaded || o.DataState == DataState.NonExistent).ToList();
            // Clearing drops anything left from an earlier call, so a second LoadChildren replaces
            // the pending set rather than adding to it.
            _loadingObjects.Clear();
            _loadingObjects.UnionWith(objects.Except(loaded));
            // Only unfinished ids are subscribed. Already finished objects are reported right
            // below without waiting for a notification.
            _repository.Subscribe(_loadingObjects.Select(o => o.Id), this);
            var allLoaded = IsAllLoaded();
            if (loaded.Count > 0)
            {
                _listener.ChildrenLoaded(loaded, allLoaded);
            }
            if (allLoaded)
            {
                ClearLoaders();
            }
            // The cancel check comes last, so objects that already finished are reported before a
            // possible cancellation of the rest.
            CheckCancelLoadChildren();
        }

        private void TryToAddLoader()
        {
            // Removing before adding keeps at most one handler from this loader attached, because
            // the constructor already attached one and LoadChildren may be called again.
            _connectionListener.ConnectionStateChanged -= connectionListener_ConnectionStateChanged;
            _connectionListener.ConnectionStateChanged += connectionListener_ConnectionStateChanged;
            HashSet<NodeViewModelChildrenLoader> set;
            if (ActiveLoaders.TryGetValue(_repository, out set))
            {
                set.Add(this);
            }
            else
            {
                ActiveLoaders.Add(_repository, new HashSet<NodeViewModelChildrenLoader>{ this });
            }
        }

        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // The ids argument is not used; every pending object is re-checked by its current
            // DataState. For example, with three pending and one now Loaded, that one is reported
            // with allLoaded false and two stay pending.
            var loaded = _loadingObjects.Where(o => o.DataState == DataState.Loaded || o.DataState == DataState.NonExistent).ToList();
            _loadingObjects.ExceptWith(loaded);
            var allLoaded = IsAllLoaded();
            if (loaded.Count > 0)
            {
                _listener.ChildrenLoaded(loaded, allLoaded);
            }
            if (allLoaded)
            {
                ClearLoaders();
            }
            CheckCancelLoadChildren();
            OnChildrenLoaded?.Invoke(this, loaded, allLoaded);
        }

        private bool IsAllLoaded()
        {
            return !_loadingObjects.Any();
        }

        private void ClearLoaders()
        {
            _connectionListener.ConnectionStateChanged -= connectionListener_ConnectionStateChanged;
            HashSet<NodeViewModelChildrenLoader> objects;
            if (ActiveLoaders.TryGetValue(_repository, out objects))
            {
                objects.Remove(this);
            }
        }

        private void CheckCancelLoadChildren()
        {
            // Cancels only when offline and every pending object is NoData. An empty pending set
            // gives false from HaveOnlyNoData, so it never cancels. The pending set itself is left
            // unchanged.
            if (!_connectionListener.IsOnline && HaveOnlyNoData(_loadingObjects))
            {
                _listener.CancelLoadChildren(_loadingObjects.Select(x => x.Id));
                _connectionListener.ConnectionStateChanged -= connectionListener_ConnectionStateChanged;
                HashSet<NodeViewModelChildrenLoader> objects;
                if (ActiveLoaders.TryGetValue(_repository, out objects))
                {
                    objects.Remove(this);
                }
            }
        }

        private bool HaveOnlyNoData(IEnumerable<IObject> objects)
        {
            // Materialises the sequence once so that Any and All read the same snapshot.
            objects = objects.ToList();
            if (objects.Any())
            {
                return objects.All(o => o.DataState == DataState.NoData);
            }
            return false;
        }

        private void connectionListener_ConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            // Any state other than Online triggers the check, and going online does nothing here.
            if (e.State != Common.Connection.ConnectionState.Online)
            {
                CheckCancelLoadChildren();
            }
        }
    }

    class ProjectionsIdComparer : IEqualityComparer<IObject>
    {
        /// <summary>
        /// Two objects are equal when both are non-null and share an Id.
        /// </summary>
        public bool Equals(IObject x, IObject y)
        {
            if (x == null || y == null)
                return false;
            return x.Id.Equals(y.Id);
        }

        public int GetHashCode(IObject obj)
        {
            return obj.GetHashCode();
        }
    }
}
