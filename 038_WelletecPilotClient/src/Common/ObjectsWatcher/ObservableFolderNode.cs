/*
 * Mirrors one repository object's children as a tree of observable nodes. Children whose type name
 * is in the leaf set become ObservableNode leaves, and those in the folder set become nested
 * ObservableFolderNode instances built the same way; all others are held as unknown ids. The node
 * subscribes to its own object id, and every notification about that id reruns ReloadChildren,
 * which loads new ids asynchronously and disposes vanished ones. Leaf additions and removals from
 * any depth are passed upward through IObservableFolderNodeListener, and each folder keeps the
 * descendant leaf ids so a removed subtree can be reported whole.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.Client.Common.ObjectsWatcher
{
    /// <summary>
    /// Нода в многоуровневой структуре, в которой могут быть как папки, так и узлы.  
    /// </summary>
    internal class ObservableFolderNode : IObjectsListener, IDispatchingListener, IObservableFolderNodeListener, IDisposable
    {
        /// <summary>
        /// Set at the end of Dispose; AddChildren and the listener callbacks check it so late
        /// loader callbacks or child notifications change nothing.
        /// </summary>
        private bool _isDisposed;
        /// <summary>
        /// Only the keys are used as type-name sets; the same dictionaries are passed by reference
        /// to every nested folder.
        /// </summary>
        private readonly ConcurrentDictionary<string, byte> _leafTypeNames;
        private readonly ConcurrentDictionary<string, byte> _folderTypeNames;
        private readonly IObject _obj;
        private readonly IProjectionsRepository _repository;
        private readonly IConnectionListener _connectionListener;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly IObservableFolderNodeListener _listener;
        private readonly Dictionary<Guid, ObservableNode> _childLeafs = new Dictionary<Guid, ObservableNode>();
        private readonly Dictionary<Guid, ObservableFolderNode> _childFolders = new Dictionary<Guid, ObservableFolderNode>();
        /// <summary>
        /// Children of neither leaf nor folder type; keeping them here stops ReloadChildren from
        /// loading them again on each reload.
        /// </summary>
        private readonly HashSet<Guid> _unknownChildren = new HashSet<Guid>();
        /// <summary>
        /// Leaf ids reported by nested folders through OnAdded, kept so GetAllLeafs can cover the
        /// whole subtree.
        /// </summary>
        private readonly HashSet<Guid> _subFolderLeafs = new HashSet<Guid>();
        private bool _isRoot;
        /// <summary>
        /// Tracks initial loading of descendants; the handler below clears it once everything has
        /// loaded, so later reloads no longer report to it.
        /// </summary>
        private ObservableHierarchyInitListener _initializationListener;

        public ObservableFolderNode(ConcurrentDictionary<string, byte> leafTypeNames, 
            ConcurrentDictionary<string, byte> folderTypeNames,
            IObject obj,
            IProjectionsRepository repository,
            IConnectionListener connectionListener,
            IContextThreadDispatcher dispatcher,
            IObservableFolderNodeListener listener, 
            bool isRoot,
            ObservableHierarchyInitListener initializationListener = null)
        {
            _isRoot = isRoot;
            _initializationListener = initializationListener;
            if (_initializationListener != null)
            {
                _initializationListener.AllDescendantsLoaded += (sender, args) =>
                {
                    _initializationListener = null;
                };
            }
            _leafTypeNames = leafTypeNames;
            _folderTypeNames = folderTypeNames;
            _obj = obj;
            _repository = repository;
            _connectionListener = connectionListener;
            _dispatcher = dispatcher;
            _listener = listener;
            // Subscribing to the own id makes Notify rerun ReloadChildren whenever this object
            // changes.
            _repository.Subscribe(new[] { obj.Id }, this);    
            ReloadChildren();
        }

        public IContextThreadDispatcher Dispatcher => _dispatcher;

        public void Dispose()
        {
            // Unsubscribes the own id and any unknown children, then disposes child nodes
            // recursively; no removals are reported to the listener here.
            _repository.Unsubscribe(new[] { _obj.Id }, this);
            if (_unknownChildren.Any())
                _repository.Unsubscribe(_unknownChildren.ToList(), this);
            foreach (var keyValuePair in _childLeafs)
            {
                keyValuePair.Value.Dispose();
            }
            foreach (var keyValuePair in _childFolders)
            {
                keyValuePair.Value.Dispose();
            }
            _isDisposed = true;
        }

        private IEnumerable<Guid> GetAllLeafs()
        {
            // Union removes duplicates, so a leaf id present in both sets is reported once.
            return _childLeafs.Keys.Union(_subFolderLeafs).ToList();
        }

        private void ReloadChildren()
        {
            // A root whose object is not yet Loaded keeps its current children; a non-root node
            // reloads whatever its object's state.
            if (_obj.DataState != DataState.Loaded && _isRoot)
            {
                return;
            }
            var objChildren = _obj.Children.Select(x => x.ObjectId).ToList();
            // Example: children {A,B,C}, leaves {A}, unknown {D} gives childrenToLoad {B,C} and
            // childrenToDispose {D}.
            var childrenToLoad = objChildren.Except(_childLeafs.Keys).Except(_childFolders.Keys).Except(_unknownChildren).ToList();
            var childrenToDispose = _childLeafs.Keys.Union(_childFolders.Keys).Union(_unknownChildren).Except(objChildren).ToList();
            if (childrenToLoad.Any())
            {
                _initializationListener?.AddChildrenToLoad(childrenToLoad);
                // The callback can arrive later, so AddChildren rechecks disposal, current
                // membership and duplicates itself.
                CreateLoader().Load(childrenToLoad, objs => AddChildren(objs));
            }
            else
            {
                // With nothing new to load, the init listener is asked whether loading has
                // finished.
                _initializationListener?.CheckAllDescendantsLoaded();
            }

            foreach (var child in childrenToDispose)
            {
                if (_childLeafs.ContainsKey(child))
                {
                    _childLeafs[child].Dispose();
                    _childLeafs.Remove(child);
                    _listener.OnRemoved(child);
                }

                if (_childFolders.ContainsKey(child))
                {
                    var node = _childFolders[child];
                    node.Dispose();
                    _childFolders.Remove(child);
                    // The disposed folder's dictionaries are not cleared, so its leaf ids can
                    // still be read here; each one is reported removed and dropped from
                    // _subFolderLeafs.
                    foreach (var leaf in node.GetAllLeafs())
                    {
                        _subFolderLeafs.Remove(leaf);
                        _listener.OnRemoved(leaf);
                    }
                }

                if (_unknownChildren.Contains(child))
                {
                    _unknownChildren.Remove(child);
                }
            }
        }

        private void AddChildren(IEnumerable<IObject> objs)
        {
            if (_isDisposed)
                return;
            foreach (var obj in objs)
            {
                // Skips objects that are no longer children or are already classified, which
                // covers overlapping loads of the same id.
                if (_obj.Children.All(x => x.ObjectId != obj.Id) ||
                    _childLeafs.Keys.Union(_childFolders.Keys).Union(_unknownChildren).Contains(obj.Id))
                {
                    continue;
                }
                if (_leafTypeNames.TryGetValue(obj.Type.Name, out byte _))
                {
                    // A direct leaf goes only into _childLeafs; GetAllLeafs takes those keys, so
                    // it is not added to _subFolderLeafs.
                    _childLeafs[obj.Id] = new ObservableNode(obj, _repository, this, _dispatcher);
                    _listener.OnAdded(obj.Id);
                    _initializationListener?.CheckAllDescendantsLoaded(obj.Id);
                }
                else if (_folderTypeNames.TryGetValue(obj.Type.Name, out byte _))
                {
                    // The nested folder reports its leaves to this node; it gets a child init
                    // listener only while initial loading is still tracked. The folder itself is
                    // not announced through OnAdded.
                    var child = new ObservableFolderNode(_leafTypeNames, 
                                                            _folderTypeNames,
                                                            obj, 
                                                            _repository, 
                                                            _connectionListener, 
                                                            _dispatcher, 
                                                            this, 
                                                            false,
                                                            _initializationListener != null 
                                                            ? new ObservableHierarchyInitListener(obj.Id, _initializationListener) 
                                                            : null);
                    _childFolders[obj.Id] = child;
                }
                else
                {
                    // Forbidden objects are subscribed to so Notify can reclassify them once they
                    // are no longer forbidden.
                    if(AccessCalculator.IsForbidden(obj.Source))
                        _repository.Subscribe(new[] { obj.Id }, this);
                    _unknownChildren.Add(obj.Id);
                    _initializationListener?.CheckAllDescendantsLoaded(obj.Id);
                }
            }
        }

        private IObjectsLoader CreateLoader()
        {
            return new ObjectsLoader(_repository, _connectionListener, _dispatcher, OperationPriority.Normal);
        }

        #region Implementation of IObjectsListener

        void IObjectsListener.Notify(IEnumerable<Guid> ids, NotificationType notificationType)
        {
            // Materialized once because ids is enumerated several times below.
            var list = ids as IList<Guid> ?? ids.ToList();
            if (list.Contains(_obj.Id))
            {
                ReloadChildren();
            }
            // Picks unknown children among the notified ids whose source is no longer forbidden.
            var filterObjs = list
                            .Intersect(_unknownChildren)
                            .Select(x => _repository.GetObject(x))
                            .Where(x => !AccessCalculator.IsForbidden(x.Source))
                            .ToList();
            if (filterObjs.Any())
            {
                var filterObjsId = filterObjs.Select(x => x.Id).ToList();
                _repository.Unsubscribe(filterObjsId, this);
                // Must come before AddChildren, which skips any id still in _unknownChildren.
                _unknownChildren.RemoveWhere(filterObjsId.Contains);
                AddChildren(filterObjs);
            }
        }

        #endregion

        #region Implementation of IObservableFolderNodeListener

        void IObservableFolderNodeListener.OnAdded(Guid id)
        {
            if (_isDisposed)
                return;
            // Passed upward first, so the id reaches the root and is recorded in _subFolderLeafs
            // at every folder level on the way.
            _listener.OnAdded(id);
            _subFolderLeafs.Add(id);
        }

        void IObservableFolderNodeListener.OnRemoved(Guid id)
        {
            if (_isDisposed)
                return;
            _listener.OnRemoved(id);
            // Removing the id here keeps this folder's GetAllLeafs from reporting the leaf again
            // if the folder is later removed.
            _subFolderLeafs.Remove(id);
        }

        void IObservableFolderNodeListener.OnUpdated(Guid id)
        {
            if (_isDisposed)
                return;
            // Updates are only forwarded; they change no bookkeeping.
            _listener.OnUpdated(id);
        }

        #endregion
    }
}
