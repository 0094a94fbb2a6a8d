/*
 * Tracks the ids of objects in a subtree below a root object and turns changesets into
 * HandleAdded, HandleUpdated and HandleRemoved calls for a derived class. Only objects whose type
 * name is in the leaf list or the folder list are followed: folders are walked for their children,
 * and only leaves reach the handlers. InitAsync loads the root and walks it. After that, each
 * changed object is reprocessed when it or its parent is already tracked. Both type-name lists
 * must be set before InitAsync and before any changeset arrives, because the handler is attached
 * in the constructor and the lists are read without null checks.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server.ObjectsWatcher
{
    abstract class ServerObjectsWatcher : IDisposable
    {

        /// <summary>
        /// Holds the ids of the root and of every tracked folder and leaf. The byte value is
        /// unused.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, byte> _treeObjects = new ConcurrentDictionary<Guid, byte>();

        private readonly ICachingLayer _cachingLayer;
        private readonly Guid _rootId;
        private readonly IChangesetCompletedNotifier _changesetNotifier;
        private System.Collections.Generic.IEnumerable<string> _leafTypeNames;
        private System.Collections.Generic.IEnumerable<string> _folderTypeNames;

        protected readonly IServerTypesCache _typesCache;
        protected bool _disposed;

        public ServerObjectsWatcher(
            Guid rootId,
            IServerTypesCache typesCache,
            IChangesetCompletedNotifier changesetNotifier,
            ICachingLayer cachingLayer)
        {
            _cachingLayer = cachingLayer;
            _rootId = rootId;
            _typesCache = typesCache;
            _changesetNotifier = changesetNotifier;
            changesetNotifier.OnChangesetCompleted += OnChangesetCompleted;
        }

        public async Task InitAsync()
        {
            var obj = await _cachingLayer.GetObjectAsync(_rootId);
            // The root is tracked whatever its type, so its direct children pass the parent test
            // in OnChangesetCompletedAsync.
            _treeObjects[_rootId] = 0;
            await ReloadChildrenAsync(obj);
        }

        protected abstract void HandleAdded(INObject obj);
        protected abstract void HandleUpdated(INObject obj);
        protected abstract void HandleRemoved(Guid id);

        protected void SetLeafTypeNames(System.Collections.Generic.IEnumerable<string> leafTypeNames)
        {
            _leafTypeNames = leafTypeNames;
        }

        protected void SetFolderTypeNames(System.Collections.Generic.IEnumerable<string> folderTypeNames)
        {
            _folderTypeNames = folderTypeNames;
        }

        private async Task ReloadChildrenAsync(INObject parent)
        {
            foreach (var child in parent.Children)
            {
                _typesCache.Types.TryGetValue(child.TypeId, out var type);
                // Children whose type is unknown or in neither list are skipped, as are ids the
                // caching layer cannot return.
                if (type == null || (!_leafTypeNames.Contains(type.Name) && !_folderTypeNames.Contains(type.Name))) continue;
                var obj = await _cachingLayer.GetObjectAsync(child.ObjectId);
                if (obj == null) continue;
                await ProcessTreeObjectAsync(obj);
            }
        }

      
        /// <summary>
        /// For a leaf: tracked and alive gives HandleUpdated, tracked and dead gives HandleRemoved,
        /// untracked and alive gives HandleAdded, and untracked and dead does nothing. The indexer
        /// here throws for an unknown type id, which both callers filter out first.
        /// </summary>
        private async Task ProcessTreeObjectAsync(INObject obj)
        {
            byte c;
            INType type = _typesCache.Types[obj.TypeId];

            if (_leafTypeNames.Contains(type.Name))
            {
                if (_treeObjects.TryGetValue(obj.Id, out c))
                {
                    if (IsAlive(obj))
                    {
                        _treeObjects[obj.Id] = 0;
                        HandleUpdated(obj);
                    }
                    else
                    {
                        _treeObjects.TryRemove(obj.Id, out c);
                        HandleRemoved(obj.Id);
                    }
                }
                else
                {
                    if (IsAlive(obj))
                    {
                        _treeObjects[obj.Id] = 0;
                        HandleAdded(obj);
                    }
                }
            }
            else //else just reload children
            {
                // An alive folder is walked again, so every tracked leaf beneath it gets
                // HandleUpdated once more. A dead folder removes its own id and everything tracked
                // beneath it, and each tracked leaf there gets HandleRemoved.
                if (IsAlive(obj))
                {
                    _treeObjects[obj.Id] = 0;
                    await ReloadChildrenAsync(obj);
                }
                else
                {
                    _treeObjects.TryRemove(obj.Id, out c);
                    await RemoveChildrenAsync(obj);
                }
            }

        }

        /// <summary>
        /// Only children that were tracked are removed. A leaf is reported with HandleRemoved,
        /// while a folder is fetched again so that its own tracked children are removed too.
        /// </summary>
        private async Task RemoveChildrenAsync(INObject parent)
        {
            foreach (var child in parent.Children)
            {
                if (!_treeObjects.TryRemove(child.ObjectId, out _)) continue;
                if (_leafTypeNames.Contains(_typesCache.Types[child.TypeId].Name))
                {
                    HandleRemoved(child.ObjectId);
                    continue;
                }
                var obj = await _cachingLayer.GetObjectAsync(child.ObjectId);
                if (obj != null) await RemoveChildrenAsync(obj);
            }
        }

        private void OnChangesetCompleted(object sender, ChangesetCompletedEventArgs e)
        {
           // The returned task is discarded. The event handler therefore returns before processing
           // ends, and several changesets can be processed at the same time.
           OnChangesetCompletedAsync(sender, e);
        }

        private async Task OnChangesetCompletedAsync(object sender, ChangesetCompletedEventArgs e)
        {
            foreach (var id in e.Changeset.Changed)
            {
                var obj = await _cachingLayer.GetObjectAsync(id);
                if (obj == null) continue;
                _typesCache.Types.TryGetValue(obj.TypeId, out var type);
                if (type == null || (!_leafTypeNames.Contains(type.Name) && !_folderTypeNames.Contains(type.Name))) continue;
                // A changed object counts only if it is tracked or its direct parent is. Example:
                // a new leaf in a tracked folder passes through its parent and gets HandleAdded,
                // while a leaf in an untracked folder is ignored.
                if (!_treeObjects.TryGetValue(id, out byte _) && !_treeObjects.TryGetValue(obj.ParentId, out byte _)) continue;
                await ProcessTreeObjectAsync(obj);
            }
        }

        /// <summary>
        /// Forbidden, recycled or deleted objects count as gone.
        /// </summary>
        private bool IsAlive(INObject obj) => obj != null && !obj.IsForbidden() && !obj.IsInRecycleBin() && !obj.IsDeleted();

        public virtual void Dispose()
        {
            // Repeated calls do nothing after the first.
            if (_disposed) return;

            _disposed = true;
            _changesetNotifier.OnChangesetCompleted -= OnChangesetCompleted;

            _treeObjects.Clear();
        }
    }
}
