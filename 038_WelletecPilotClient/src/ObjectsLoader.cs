/*
 * Loads repository objects by id and hands them back through callbacks or a Task. ObjectsLoader
 * makes a new ObjectsLoaderImpl for every request. That impl passes the ids to a
 * NodeViewModelChildrenLoader, acts as its IChildrenLoaderListener, and forwards results to the
 * caller's handlers, going through the dispatcher when one was given. SimultaneousLoader wraps any
 * IObjectsLoader and holds results back until every requested id has arrived. AsyncObjectLoader
 * wraps a loader in a Task and turns a cancelled load into an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.Client
{
    internal class ObjectsLoader : IObjectsLoader
    {
        private readonly IProjectionsRepository _repository;
        private readonly IConnectionListener _connectionListener;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly OperationPriority _priority;

        /// <summary>
        /// The dispatcher is optional; when it is null, result handlers run on whatever thread the
        /// children loader calls back on. The priority is passed unchanged into every load.
        /// </summary>
        public ObjectsLoader(IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher = null, OperationPriority priority = OperationPriority.Medium)
        {
            _repository = repository;
            _connectionListener = connectionListener;
            _dispatcher = dispatcher;
            _priority = priority;
        }

        public void Load(IEnumerable<Guid> idsToLoad, Action<IEnumerable<IObject>> childrenLoadedHandler, Action childrenLoadFailedHandler = null)
        {
            // Each call needs its own instance because ObjectsLoaderImpl keeps the handlers in
            // fields, so a shared one would let a later request overwrite the handlers of a
            // request still in flight.
            var loader = new ObjectsLoaderImpl(_repository, _connectionListener, _dispatcher, _priority);
            loader.Load(idsToLoad, childrenLoadedHandler, childrenLoadFailedHandler);
        }

        private class ObjectsLoaderImpl : IChildrenLoaderListener, IObjectsLoader
        {
            private Action<IEnumerable<IObject>> _childrenLoadedHandler;
            private Action _childrenLoadFailedHandler;
            private readonly IProjectionsRepository _repository;
            private readonly IConnectionListener _connectionListener;
            private readonly IContextThreadDispatcher _dispatcher;
            private readonly OperationPriority _priority;

            public ObjectsLoaderImpl(IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher, OperationPriority priority = OperationPriority.Medium)
            {
                _repository = repository;
                _connectionListener = connectionListener;
                _dispatcher = dispatcher;
                _priority = priority;
            }

            /// <summary>
            /// The handlers are stored before LoadChildren starts because the listener callbacks
            /// read them, and those callbacks could fire during or after the call.
            /// </summary>
            public void Load(IEnumerable<Guid> idsToLoad, Action<IEnumerable<IObject>> childrenLoadedHandler, Action childrenLoadFailedHandler = null)
            {
                _childrenLoadedHandler = childrenLoadedHandler;
                _childrenLoadFailedHandler = childrenLoadFailedHandler;

                var loader = new NodeViewModelChildrenLoader(_repository, this, _connectionListener, _priority);
                loader.LoadChildren(idsToLoad);
            }

            void IChildrenLoaderListener.ChildrenLoaded(IEnumerable<IObject> childObjects)
            {
                // With a dispatcher the handler is queued with BeginInvoke, so it runs later on
                // the dispatcher's thread and this method returns at once.
                if (_dispatcher != null)
                    _dispatcher.BeginInvoke(() => _childrenLoadedHandler(childObjects));
                else
                    _childrenLoadedHandler(childObjects);
            }

            /// <summary>
            /// The cancelled ids are not passed on, and without a failure handler a cancellation
            /// reaches the caller as nothing at all.
            /// </summary>
            void IChildrenLoaderListener.CancelLoadChildren(IEnumerable<Guid> ids)
            {
                if (_childrenLoadFailedHandler != null)
                    _childrenLoadFailedHandler();
            }
        }
    }

    internal class SimultaneousLoader : IObjectsLoader
    {
        private readonly IObjectsLoader _loader;

        public SimultaneousLoader(IObjectsLoader loader)
        {
            _loader = loader;
        }

        public void Load(IEnumerable<Guid> idsToLoad, Action<IEnumerable<IObject>> childrenLoadedHandler, Action childrenLoadFailedHandler = null)
        {
            // The ids are materialised once, so the helper and the wrapped loader see the same set
            // and a lazy sequence is not enumerated twice.
            var ids = idsToLoad.ToArray();
            var callbackHelper = new CallbackHelper(ids, childrenLoadedHandler);
            _loader.Load(ids, callbackHelper.CachedChilderenLoadHandler, childrenLoadFailedHandler);
        }

        /// <summary>
        /// Collects objects across successive handler calls for one request; a new helper per Load
        /// keeps requests apart.
        /// </summary>
        private class CallbackHelper
        {
            private readonly Action<IEnumerable<IObject>> _childrenLoadedHandler;
            private readonly HashSet<Guid> _idsToLoad;
            /// <summary>
            /// Keyed by id, so an object reported again replaces its earlier copy instead of
            /// counting twice.
            /// </summary>
            private readonly Dictionary<Guid, IObject> _loadedItems = new Dictionary<Guid, IObject>();

            public CallbackHelper(IEnumerable<Guid> idsToLoad, Action<IEnumerable<IObject>> childrenLoadedHandler)
            {
                _childrenLoadedHandler = childrenLoadedHandler;
                _idsToLoad = new HashSet<Guid>(idsToLoad);
            }

            /// <summary>
            /// Objects whose id was not requested are ignored. For example, a request for A and B
            /// where the first callback brings A holds 1 of 2 and calls nothing; a second callback
            /// bringing B makes 2 of 2 and fires the handler with both.
            /// </summary>
            public void CachedChilderenLoadHandler(IEnumerable<IObject> objs)
            {
                foreach (var obj in objs.Where(loaded => _idsToLoad.Contains(loaded.Id)))
                {
                    _loadedItems[obj.Id] = obj;
                }

                // An empty id list satisfies this on the first callback, so the handler gets an
                // empty collection. Once the set is complete, any later callback fires the handler
                // again with the full set.
                if (_idsToLoad.Count == _loadedItems.Keys.Count && _loadedItems.Keys.All(x => _idsToLoad.Contains(x)))
                {
                    _childrenLoadedHandler.Invoke(_loadedItems.Values);
                }
            }
        }
    }

    internal class AsyncObjectLoader
    {
        private readonly IObjectsLoader _loader;

        public AsyncObjectLoader(IObjectsLoader loader)
        {
            _loader = loader;
        }

        public AsyncObjectLoader(IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher = null, OperationPriority priority = OperationPriority.Medium)
        {
            _loader = new ObjectsLoader(repository, connectionListener, dispatcher, priority);
        }

        public System.Threading.Tasks.Task<IEnumerable<IObject>> Load(IEnumerable<Guid> idsToLoad)
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<IEnumerable<IObject>>();
            var ids = idsToLoad.ToArray();
            // Both outcomes use TrySetResult, so only the first callback settles the task and
            // later ones are ignored instead of throwing. A cancellation completes the task with
            // an empty list rather than faulting it, and if neither callback runs the task never
            // completes.
            _loader.Load(ids, objs => tcs.TrySetResult(objs), () => tcs.TrySetResult(new List<IObject>()));
            return tcs.Task;
        }

        public async System.Threading.Tasks.Task<IObject> Load(Guid idToLoad)
        {
            var ids = new[] {idToLoad};
            // Yields null when the load was cancelled or returned nothing, because FirstOrDefault
            // of an empty list is the default.
            return (await Load(ids)).FirstOrDefault();
        }
    }
}
