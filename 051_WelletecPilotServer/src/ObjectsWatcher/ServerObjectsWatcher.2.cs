/*
 * Tracks a subtree of objects below a root and reports changes to leaf objects through the
 * abstract HandleAdded, HandleUpdated and HandleRemoved. Only children whose type name is in the
 * leaf or folder lists are followed; folders are walked and leaves are reported. InitAsync scans
 * the tree once. After that, each completed changeset is checked for objects that are tracked or
 * sit directly under a tracked object. Subclasses must set both type-name lists before InitAsync
 * and before any changeset arrives, because Contains on a null list throws.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.ObjectsWatcher
{
    abstract class ServerObjectsWatcher : IDisposable
    {
        /// <summary>
        /// Set of tracked ids, with the byte value unused. It holds the root and the live folders
        /// and leaves reached so far, which lets a later change tell an update from an addition.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, byte> _treeObjects = new ConcurrentDictionary<Guid, byte>();
        private readonly ICachingLayer _cachingLayer;
        private readonly Guid _rootId;
        private readonly IChangesetCompletedNotifier _changesetNotifier;
        private IEnumerable<string> _leafTypeNames;
        private IEnumerable<string> _folderTypeNames;

        protected readonly IServerTypesCache _typesCache;
        protected bool _disposed = false;

        public ServerObjectsWatcher(Guid rootId, IServerTypesCache typesCache, IChangesetCompletedNotifier changesetNotifier, ICachingLayer cachingLayer)
        {
            _cachingLayer = cachingLayer;
            _rootId = rootId;
            _typesCache = typesCache;
            _changesetNotifier = changesetNotifier;
            // The handler is attached at once, before InitAsync runs, and is detached in Dispose.
            changesetNotifier.OnChangesetCompleted += OnChangesetCompleted;
        }

        public async Task InitAsync()
        {
            var root = await _cachingLayer.GetObjectAsync(_rootId);
            // The root is tracked without any type check, so changesets that touch its direct
            // children are picked up.
            _treeObjects[_rootId] = 0;
            await ReloadChildrenAsync(root);
        }

        protected void SetLeafTypeNames(IEnumerable<string> leafTypeNames)
        {
            _leafTypeNames = leafTypeNames;
        }
        
        protected void SetFolderTypeNames(IEnumerable<string> folderTypeNames)
        {
            _folderTypeNames = folderTypeNames;
        }

        private async Task ReloadChildrenAsync(INObject parent)
        {
            foreach (var child in parent.Children)
            {
                // Children whose type is not in the cache are skipped, as are objects the caching
                // layer cannot return.
                _typesCache.Types.TryGetValue(child.TypeId, out INType type);
                if (type == null)
                    continue;

                if (_leafTypeNames.Contains(type.Name) || _folderTypeNames.Contains(type.Name))
                {
                    var obj = await _cachingLayer.GetObjectAsync(child.ObjectId);
                    if (obj == null)
                        continue;
                    await ProcessTreeObjectAsync(obj);
                }
            }
        }

        private async Task ProcessTreeObjectAsync(INObject obj)
        {
            // The indexer throws for an unknown type, and every caller passes only objects whose
            // type it has already found.
            var type = _typesCache.Types[obj.TypeId];
            byte b;
            // For leaves, tracked and alive raises an update, tracked and dead raises a removal,
            // untracked and alive raises an addition, and untracked and dead does nothing.
            if (_leafTypeNames.Contains(type.Name))
            {
                if (_treeObjects.TryGetValue(obj.Id, out b))
                {
                    if (IsAlive(obj))
                    {
                        _treeObjects[obj.Id] = 0;
                        HandleUpdated(obj);
                    }
                    else
                    {
                        _treeObjects.TryRemove(obj.Id, out b);
                        HandleRemoved(obj.Id);
                    }
                }
                else if (IsAlive(obj))
                {
                    _treeObjects[obj.Id] = 0;
                    HandleAdded(obj);
                }
            }
            else
            {
                if (IsAlive(obj))
                {
                    _treeObjects[obj.Id] = 0;
                    // A live folder is walked recursively, so nested leaves get reported as added.
                    // A dead folder is untracked together with everything tracked beneath it, and
                    // removals are raised for its leaves.
                    await ReloadChildrenAsync(obj);
                }
                else
                {
                    _treeObjects.TryRemove(obj.Id, out b);
                    await RemoveChildrenAsync(obj);
                }
            }
        }

        private async Task RemoveChildrenAsync(INObject parent)
        {
            foreach (var child in parent.Children)
            {
                // Only children that were tracked are visited, and each is untracked here. A leaf
                // raises HandleRemoved, while any other child is loaded and its own tracked
                // children are removed in turn.
                if (!_treeObjects.TryRemove(child.ObjectId, out _))
                    continue;

                if (_leafTypeNames.Contains(_typesCache.Types[child.TypeId].Name))
                {
                    HandleRemoved(child.ObjectId);
                    continue;
                }

                var obj = await _cachingLayer.GetObjectAsync(child.ObjectId);
                if (obj != null)
                    await RemoveChildrenAsync(obj);
            }
        }

        protected abstract void HandleAdded(INObject obj);

        protected abstract void HandleUpdated(INObject obj);

        protected abstract void HandleRemoved(Guid id);

        private void OnChangesetCompleted(object sender, ChangesetCompletedEventArgs e)
        {
            // The task is discarded, so the event returns before processing ends and exceptions
            // inside it are not observed here.
            _ = OnChangesetCompletedAsync(sender, e);
        }
        
        private async Task OnChangesetCompletedAsync(object sender, ChangesetCompletedEventArgs e)
        {
            foreach (var changedId in e.Changeset.Changed)
            {
                var changedObj = await _cachingLayer.GetObjectAsync(changedId);
                
                if (changedObj == null)
                    continue;

                _typesCache.Types.TryGetValue(changedObj.TypeId, out INType type);

                if (type == null)
                    continue;

                if (_leafTypeNames.Contains(type.Name) || _folderTypeNames.Contains(type.Name))
                {
                    // Matching on the parent lets a new object placed in a tracked folder be
                    // added. Any other object is ignored unless it is already tracked.
                    if (_treeObjects.TryGetValue(changedId, out _) || _treeObjects.TryGetValue(changedObj.ParentId, out _))
                    {
                        await ProcessTreeObjectAsync(changedObj);
                    }
                }
            }
        }

        private bool IsAlive(INObject obj)
        {
            // Forbidden, recycled and deleted objects all count as gone.
            return obj != null && !obj.IsForbidden() && !obj.IsInRecycleBin() && !obj.IsDeleted();
        }

        public virtual void Dispose()
        {
            // Calls after the first do nothing.
            if (_disposed)
                return;

            _disposed = true;
            _changesetNotifier.OnChangesetCompleted -= OnChangesetCompleted;
            _treeObjects.Clear();
        }
    }
}
