/*
 * Runs each Load request through its own private listener object. That object drives a
 * NodeViewModelChildrenLoader and passes its reports on to the caller's handlers. Because a new
 * listener and loader are built per call, concurrent requests keep separate handlers. Successful
 * batches may arrive several times, once for the already-available objects and again as others
 * finish. They are posted through the dispatcher when one is given.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.ClientCore
{
    public class ObjectsLoader : IObjectsLoader
    {
        private readonly IProjectionsRepository _repository;
        private readonly IConnectionListener _connectionListener;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly OperationPriority _priority;

        public ObjectsLoader(IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher, OperationPriority priority = OperationPriority.Normal)
        {
            _repository = repository;
            _connectionListener = connectionListener;
            _dispatcher = dispatcher;
            _priority = priority;
        }

        public void Load(IEnumerable<Guid> idsToLoad, Action<IEnumerable<IObject>> childrenLoadedHandler, Action childrenLoadFailedHandler = null)
        {
            // The outer priority is passed on explicitly, so the inner class's own Low default is
            // not used here.
            var loader = new ObjectsLoaderImpl(_repository, _connectionListener, _dispatcher, _priority);
            loader.Load(idsToLoad, childrenLoadedHandler, childrenLoadFailedHandler);
        }

        /// <summary>
        /// Implements IChildrenLoaderListener so that the NodeViewModelChildrenLoader it creates
        /// reports back to it. The handlers are stored before loading starts, because LoadChildren
        /// can report synchronously from inside the call.
        /// </summary>
        private class ObjectsLoaderImpl : IChildrenLoaderListener, IObjectsLoader
        {
            private readonly IProjectionsRepository _repository;
            private readonly IConnectionListener _connectionListener;
            private readonly IContextThreadDispatcher _dispatcher;
            private readonly OperationPriority _priority;
            private Action<IEnumerable<IObject>> _childrenLoadedHandler;
            private Action _childrenLoadFailedHandler;

            public ObjectsLoaderImpl(IProjectionsRepository repository, IConnectionListener connectionListener, IContextThreadDispatcher dispatcher, OperationPriority priority = OperationPriority.Low)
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
                var loader = new NodeViewModelChildrenLoader(_repository, _dispatcher, this, _connectionListener, _priority);
                loader.LoadChildren(idsToLoad);
            }

            /// <summary>
            /// The allLoaded flag is dropped, so the handler receives each partial batch with no
            /// sign of whether more will follow. With a dispatcher the handler runs later on its
            /// context; without one it runs inline.
            /// </summary>
            void IChildrenLoaderListener.ChildrenLoaded(IEnumerable<IObject> childObjects, bool allLoaded)
            {
                if (_dispatcher != null)
                {
                    _dispatcher.BeginInvoke(() => _childrenLoadedHandler.Invoke(childObjects));
                    return;
                }

                _childrenLoadedHandler.Invoke(childObjects);
            }

            /// <summary>
            /// The ids being cancelled are not passed on; an absent failure handler means
            /// cancellation is silently ignored.
            /// </summary>
            void IChildrenLoaderListener.CancelLoadChildren(IEnumerable<Guid> ids)
            {
                _childrenLoadFailedHandler?.Invoke();
            }
        }
    }
}
