/*
 * Asks the repository for objects and reports them to an IChildrenLoaderListener as they become
 * available. Objects already loaded or known not to exist are reported at once. The rest are kept
 * as pending, and Notify, the repository callback, re-checks them. While loading is pending, the
 * loader registers itself in a static table keyed by repository and watches the connection. When
 * loading finishes, or the client is offline and every pending object still has no data, it
 * unregisters and stops watching.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using ConnectionState = Welletec.Pilot.Core.ConnectionState;

namespace Welletec.Pilot.ClientCore
{
    public class NodeViewModelChildrenLoader : IObjectsListener, IDispatchingListener
    {
        public event Action<NodeViewModelChildrenLoader, IEnumerable<IObject>, bool> OnChildrenLoaded;

        private readonly IProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IChildrenLoaderListener _listener;
        private readonly IConnectionListener _connectionListener;
        private readonly OperationPriority _priority;
        
        public IContextThreadDispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        private readonly ConcurrentDictionary<Guid, IObject> _loadingObjects = new ConcurrentDictionary<Guid, IObject>();
        /// <summary>
        /// Holds each active loader in a per-repository set; the byte value is only a placeholder.
        /// Since ConditionalWeakTable does not keep its keys alive, an entry vanishes with its
        /// repository. ClearLoader removes the loader from its set.
        /// </summary>
        private static readonly ConditionalWeakTable<IProjectionsRepository, ConcurrentDictionary<NodeViewModelChildrenLoader, byte>> ActiveLoaders = new ConditionalWeakTable<IProjectionsRepository, ConcurrentDictionary<NodeViewModelChildrenLoader, byte>>();

        public NodeViewModelChildrenLoader(IProjectionsRepository repository, IContextThreadDispatcher dispatcher,
            IChildrenLoaderListener listener, IConnectionListener connectionListener,
            OperationPriority priority = OperationPriority.Low)
        {
            _repository = repository;
            _dispatcher = dispatcher;
            _listener = listener;
            _connectionListener = connectionListener;
            _priority = priority;
            _connectionListener.ConnectionStateChanged += connectionListener_ConnectionStateChanged;
        }

        public void LoadChildren(Guid child)
        {
            LoadChildren(new[] { child });
        }

        /// <summary>
        /// For ids {A,B,C} where only A is already loaded, the listener gets [A] with allLoaded
        /// false, and B and C stay pending. Clearing first drops anything pending from an earlier
        /// call on this instance.
        /// </summary>
        public void LoadChildren(IEnumerable<Guid> children)
        {
            TryToAddLoader();
            var objects = _repository.GetObjects(children, this, _priority).ToList();
            var loadedObjects = objects.Where(o => o.DataState == DataState.Loaded || o.DataState == DataState.NonExistent).ToList();
            _loadingObjects.Clear();
            foreach (var o in objects.Except(loadedObjects))
                _loadingObjects[o.Id] = o;
            var allLoaded = IsAllLoaded();
            if (loadedObjects.Count > 0)
                _listener.ChildrenLoaded(loadedObjects, allLoaded);
            if (allLoaded)
                ClearLoader();
            CheckCancelLoadChildren();
        }
        private void TryToAddLoader()
        {
            // Removing the handler before adding it keeps exactly one subscription, even though
            // the constructor has already subscribed.
            _connectionListener.ConnectionStateChanged -= connectionListener_ConnectionStateChanged;
            _connectionListener.ConnectionStateChanged += connectionListener_ConnectionStateChanged;
            ActiveLoaders.GetOrCreateValue(_repository).TryAdd(this, 0);
        }

        /// <summary>
        /// The ids and notification type are ignored; every pending object's current DataState is
        /// re-scanned instead. OnChildrenLoaded is raised on every call, even when nothing new
        /// finished.
        /// </summary>
        public void Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            var objects = _loadingObjects.Where(kvp => kvp.Value.DataState == DataState.Loaded || kvp.Value.DataState == DataState.NonExistent).Select(kvp => kvp.Value).ToList();
            foreach (var dataObject in objects)
            {
                IObject o;
                _loadingObjects.TryRemove(dataObject.Id, out o);
            }
            var allLoaded = IsAllLoaded();
            if (objects.Count > 0)
                _listener.ChildrenLoaded(objects, allLoaded);
            if (allLoaded)
                ClearLoader();

            CheckCancelLoadChildren();

            OnChildrenLoaded?.Invoke(this, objects, allLoaded);
        }

        private bool IsAllLoaded()
        {
            return !_loadingObjects.Any();
        }

        private void ClearLoader()
        {
            _connectionListener.ConnectionStateChanged -= connectionListener_ConnectionStateChanged;
            if (ActiveLoaders.TryGetValue(_repository, out var loaders))
            {
                loaders.TryRemove(this, out _);
            }
        }

        /// <summary>
        /// Does nothing when nothing is pending, because HaveOnlyNoData needs at least one object.
        /// A pending object in any state other than NoData also blocks cancellation.
        /// </summary>
        private void CheckCancelLoadChildren()
        {
            var loadingObjects = _loadingObjects.Values.ToList();
            if (!_connectionListener.IsOnline && HaveOnlyNoData(loadingObjects))
            {
                _listener.CancelLoadChildren(loadingObjects.Select(x => x.Id));
                ClearLoader();
            }
        }

        private bool HaveOnlyNoData(IList<IObject> objects)
        {
            return objects.Any() && objects.All(o => o.DataState == DataState.NoData);
        }

        /// <summary>
        /// Only a switch to Offline is acted on. Other state changes leave pending loads waiting
        /// for Notify.
        /// </summary>
        private void connectionListener_ConnectionStateChanged(object sender, ConnectionStateEventArgs e)
        {
            if (e.State == ConnectionState.Offline)
            {
                CheckCancelLoadChildren();
            }
        }
    }
}
