/*
 * Loads child objects from the projections repository and hands them to a listener once their data
 * state is Actual or HeadlessActual. Objects still without such data are kept in a set ordered by
 * id and subscribed to. Each repository notification re-checks that set, passes on the objects
 * that became ready and removes them. While anything is pending, the loader stays in a static set
 * and listens for connection changes; when the set empties, it leaves both. If the client is
 * offline and every pending object has NoData, the listener is told to cancel those ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client.Controls
{
    public class NodeViewModelChildrenLoader : IObjectsListener
    {
        /// <summary>
        /// The static reference keeps each loader with pending children reachable while it waits
        /// for notifications; CheckLoaded removes it once nothing is pending.
        /// </summary>
        private static readonly ConcurrentHashSet<NodeViewModelChildrenLoader> ActiveLoaders =
            new ConcurrentHashSet<NodeViewModelChildrenLoader>();

        private readonly IProjectionsRepository _repository;
        private readonly IChildrenLoaderListener _listener;
        private readonly IConnectionListener _connectionListener;
        private readonly OperationPriority _priority;
        /// <summary>
        /// Holds the pending objects, made unique by Id through ProjectionsIdComparer; their
        /// DataState is read again on every Notify.
        /// </summary>
        private readonly SortedSet<IObject> _loadingObjects = new SortedSet<IObject>(new ProjectionsIdComparer());

        public NodeViewModelChildrenLoader(IProjectionsRepository repository, IChildrenLoaderListener listener, IConnectionListener connectionListener, OperationPriority priority = OperationPriority.Preload)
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
            ActiveLoaders.TryAdd(this); 
            // Removing the handler before adding it leaves exactly one attached, even though the
            // constructor has already added one and LoadChildren may run again.
            _connectionListener.ConnectionStateChanged -= connectionListener_ConnectionStateChanged;
            _connectionListener.ConnectionStateChanged += connectionListener_ConnectionStateChanged;

            var loadedObjects = _repository.GetObjects(children, _priority).ToList();
            var notNoDataLoadedObjects = loadedObjects.Where(o => o.DataState == DataState.Actual || o.DataState == DataState.HeadlessActual).ToList();

            // Each call replaces the pending set instead of adding to it, so ids from an earlier
            // call that are still loading are no longer tracked here.
            _loadingObjects.Clear();
            _loadingObjects.UnionWith(loadedObjects.Except(notNoDataLoadedObjects));
            _repository.Subscribe(_loadingObjects.Select(o => o.Id), this);

            if (notNoDataLoadedObjects.Count > 0)
            {
                _listener.ChildrenLoaded(notNoDataLoadedObjects);
            }
            // The order matters: CheckLoaded releases the loader when nothing is pending, and
            // CheckCancelLoadChildren then cancels nothing, because HaveOnlyNoData is false for an
            // empty set.
            CheckLoaded();
            CheckCancelLoadChildren();
        }

        /// <summary>
        /// The ids and notification type are not used; every pending object is re-scanned, so one
        /// notification can deliver several ready objects at once.
        /// </summary>
        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            var list = _loadingObjects.Where(o => o.DataState == DataState.Actual || o.DataState == DataState.HeadlessActual).ToList();
            if (list.Count > 0)
            {
                _listener.ChildrenLoaded(list);
                _loadingObjects.ExceptWith(list);
            }
            CheckLoaded();
            CheckCancelLoadChildren();
        }

        private void CheckLoaded()
        {
            if (!_loadingObjects.Any())
            {
                ActiveLoaders.TryRemove(this);
                _connectionListener.ConnectionStateChanged -= connectionListener_ConnectionStateChanged;
            }
        }

        private void CheckCancelLoadChildren()
        {
            if (!_connectionListener.IsOnline && HaveOnlyNoData(_loadingObjects))
            {
                _listener.CancelLoadChildren(_loadingObjects.Select(x => x.Id));
            }
        }

        private bool HaveOnlyNoData(IEnumerable<IObject> objects)
        {
            // The source is materialised once, so Any and All do not enumerate it twice. An empty
            // collection gives false, so an empty pending set is never cancelled.
            objects = objects.ToList();
            return objects.Any() && objects.All(o => o.DataState == DataState.NoData);
        }

        private void connectionListener_ConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            // Only a change to a state other than Online triggers the cancel check; coming back
            // online does nothing here.
            if (e.State != ConnectionState.Online)
            {
                CheckCancelLoadChildren();
            }
        }
    }

    /// <summary>
    /// Orders objects by Id, with null before any object and two nulls equal; in the SortedSet this
    /// makes two instances with the same Id count as a single entry.
    /// </summary>
    internal class ProjectionsIdComparer : Comparer<IObject>
    {
        public override int Compare(IObject x, IObject y)
        {
            if (x == null && y == null)
            {
                return 0;
            }

            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            return x.Id.CompareTo(y.Id);
        }
    }

}
