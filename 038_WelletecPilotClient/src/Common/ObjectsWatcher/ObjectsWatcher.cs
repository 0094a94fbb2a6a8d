using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Common.ObjectsWatcher
{
    /// <summary>
    /// Base of the client's watchers: watches the objects under a root whose type names are in the
    /// leaf set, walking into objects whose type names are in the folder set, and hands each added,
    /// changed or removed leaf to the subclass. Both sets may grow later (a leaf type added to the
    /// set is taken by the next walk). Init starts the watch; until then nothing is reported.
    /// </summary>
    internal abstract class ObjectsWatcher : IObservableFolderNodeListener, IDisposable
    {
        private readonly Guid _rootId;
        protected readonly ConcurrentDictionary<string, byte> _leafTypeNames;
        protected readonly ConcurrentDictionary<string, byte> _folderTypeNames;
        protected readonly IProjectionsRepository _repository;
        protected readonly IConnectionListener _connectionListener;
        protected readonly IContextThreadDispatcher _dispatcher;
        private ObservableFolderNode _rootNode;
        private bool _isDisposed;

        protected ObjectsWatcher(Guid rootId,
            IEnumerable<string> leafTypeNames,
            IEnumerable<string> folderTypeNames,
            IProjectionsRepository repository,
            IConnectionListener connectionListener,
            IContextThreadDispatcher dispatcher)
            : this(rootId, ToSet(leafTypeNames), ToSet(folderTypeNames), repository, connectionListener, dispatcher)
        {
        }

        protected ObjectsWatcher(Guid rootId,
            ConcurrentDictionary<string, byte> leafTypeNames,
            ConcurrentDictionary<string, byte> folderTypeNames,
            IProjectionsRepository repository,
            IConnectionListener connectionListener,
            IContextThreadDispatcher dispatcher)
        {
            _rootId = rootId;
            _leafTypeNames = leafTypeNames;
            _folderTypeNames = folderTypeNames;
            _repository = repository;
            _connectionListener = connectionListener;
            _dispatcher = dispatcher;
        }

        protected abstract void HandleAdded(IObject obj);
        protected abstract void HandleUpdated(IObject obj);
        protected abstract void HandleRemoved(Guid id);

        /// <summary>
        /// Loads the root and starts watching it. The init listener, when given, is raised once the
        /// root and everything below it has loaded.
        /// </summary>
        protected void Init(ObservableHierarchyInitListener initializationListener = null)
        {
            var loader = new ObjectsLoader(_repository, _connectionListener, _dispatcher, OperationPriority.Normal);
            loader.Load(new[] { _rootId }, objs =>
            {
                var root = objs.FirstOrDefault(x => x.Id == _rootId);
                // A second answer for the root, or one that comes after Dispose, starts nothing.
                if (root == null || _rootNode != null || _isDisposed)
                    return;
                _rootNode = new ObservableFolderNode(_leafTypeNames, _folderTypeNames, root, _repository, _connectionListener, _dispatcher, this, true, initializationListener);
            });
        }

        public virtual void Dispose()
        {
            if (_isDisposed)
                return;
            _isDisposed = true;
            _rootNode?.Dispose();
            _rootNode = null;
        }

        private static ConcurrentDictionary<string, byte> ToSet(IEnumerable<string> names)
        {
            return new ConcurrentDictionary<string, byte>(names.Distinct().Select(x => new KeyValuePair<string, byte>(x, 0)));
        }

        #region Implementation of IObservableFolderNodeListener

        void IObservableFolderNodeListener.OnAdded(Guid id)
        {
            if (_isDisposed)
                return;
            HandleAdded(_repository.GetObject(id));
        }

        void IObservableFolderNodeListener.OnUpdated(Guid id)
        {
            if (_isDisposed)
                return;
            HandleUpdated(_repository.GetObject(id));
        }

        void IObservableFolderNodeListener.OnRemoved(Guid id)
        {
            if (_isDisposed)
                return;
            HandleRemoved(id);
        }

        #endregion
    }
}
