/*
 * Implements IObjectsLoader by creating a fresh inner listener for each Load call, which drives a
 * new NodeViewModelChildrenLoader for the requested ids. Each batch that finishes goes to the
 * caller's success handler: through the dispatcher when one was given, otherwise synchronously on
 * the reporting thread. An offline cancellation calls the failure handler.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;

namespace Welletec.Pilot.ClientCore
{
    public class ObjectsLoader : IObjectsLoader
    {
        private readonly IProjectionsRepository _repository;
        private readonly IConnectionListener _connectionListener;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly OperationPriority _priority;

        public ObjectsLoader(IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher = null,
            OperationPriority priority = OperationPriority.Medium)
        {
            _repository = repository;
            _connectionListener = connectionListener;
            _dispatcher = dispatcher;
            _priority = priority;
        }

        public void Load(IEnumerable<Guid> idsToLoad, Action<IEnumerable<IObject>> childrenLoadedHandler, Action childrenLoadFailedHandler = null)
        {
            // A new instance per call gives each request its own handler pair, so overlapping
            // loads don't overwrite each other's callbacks.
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

            public ObjectsLoaderImpl(IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher,
                OperationPriority priority = OperationPriority.High)
            {
                _repository = repository;
                _connectionListener = connectionListener;
                _dispatcher = dispatcher;
                _priority = priority;
            }

            public void Load(IEnumerable<Guid> idsToLoad, Action<IEnumerable<IObject>> childrenLoadedHandler, Action childrenLoadFailedHandler = null)
            {
                _childrenLoadedHandler = childrenLoadedHandler;
                _childrenLoadFailedHandler = childrenLoadFailedHandler;

                // The children loader isn't stored. While its request is pending, it stays
                // reachable through its static table entry and its connection-listener
                // subscription.
                var loader = new NodeViewModelChildrenLoader(_repository, this, _connectionListener, _priority);
                loader.LoadChildren(idsToLoad);
            }

            /// <summary>
            /// Runs once per finished batch, so the success handler can be called several times for
            /// one Load. The allLoaded flag is not passed on.
            /// </summary>
            void IChildrenLoaderListener.ChildrenLoaded(IEnumerable<IObject> childObjects, bool allLoaded)
            {
                // With a dispatcher the handler is queued through BeginInvoke and runs later on
                // the dispatcher's context rather than inside the repository notification.
                if (_dispatcher != null)
                    _dispatcher.BeginInvoke(() => _childrenLoadedHandler(childObjects));
                else
                    _childrenLoadedHandler(childObjects);
            }

            void IChildrenLoaderListener.CancelLoadChildren(IEnumerable<Guid> ids)
            {
                // The cancelled ids are not passed on, and with no failure handler the
                // cancellation is silently dropped.
                _childrenLoadFailedHandler?.Invoke();
            }
        }
    }
}
