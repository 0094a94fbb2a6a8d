/*
 * Defers deletion of project items. Delete marks an item hidden as deleted and records it in a
 * two-way path/item map. A one-second timer posts Clean onto the shared prioritized queue. Clean
 * deletes pending items only after five seconds pass with no Delete call, except content deletes
 * of non-stored items, which happen at once. Until an item is cleaned, TryRestoreFile can take a
 * file back by its path and unhide it. Opened items stay in the map for a later pass, and Dispose
 * runs a forced clean and waits for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using LongPath = Pri.LongPath;

namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    internal class DeleteQueue : IDeleteQueue, IDisposable
    {
        private static readonly TimeSpan DeleteActivityTimeout = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan CleanPeriod = TimeSpan.FromSeconds(1);

        private readonly IPrioritizedQueue _prioritizedQueue;
        private readonly System.Threading.Timer _cleanTimer;

        private readonly ItemsContainer _items = new ItemsContainer(); 

        /// <summary>
        /// MaxValue makes now minus this time negative, so unforced cleans return early until the
        /// first Delete call sets a real time.
        /// </summary>
        private DateTime _lastDeleteActivity = DateTime.MaxValue;

        public DeleteQueue(IPrioritizedQueue prioritizedQueue)
        {
            _prioritizedQueue = prioritizedQueue;
            // The first tick and the period are both one second. The callback only posts work, so
            // Clean itself runs wherever the queue runs its actions.
            _cleanTimer = new System.Threading.Timer(OnCleanTimerTick, null, CleanPeriod, CleanPeriod);
        }

        public void Delete(ProjectItem item, DeleteMode deleteMode)
        {
            // The map is keyed by item, so a second Delete of the same item keeps the path
            // recorded the first time.
            if (!_items.Contains(item))
            {
                _items.Add(item, item.FullPath);
            }

            item.SetHideFlag(HideFlags.MarkedAsDeleted, true, NotificationMode.Notify);

            // Content deletes of items that are not StoredProjectItem skip the grace period and
            // leave the map at once, so they can no longer be restored.
            if (deleteMode == DeleteMode.DeleteContent && !(item is StoredProjectItem))
            {
                DoDelete(item);
                _items.Remove(item);
            }

            // Every call pushes the next unforced clean at least five seconds out. For example,
            // Deletes at 0s and 3s mean nothing is cleaned before 8s.
            _lastDeleteActivity = DateTime.UtcNow;
        }

        public bool TryRestoreFile(string fullPath, out ProjectFile projectFile)
        {
            ProjectItem item;
            if (!_items.TryGetProjectItem(fullPath, out item))
            {
                projectFile = null;
                return false;
            }
            
            // A path that maps to a non-file item returns false with null and leaves that item
            // queued and hidden.
            projectFile = item as ProjectFile;
            if (projectFile == null)
                return false;

            item.SetHideFlag(HideFlags.MarkedAsDeleted, false, NotificationMode.Notify);
            _items.Remove(item);
            return true;
        }

        private void OnCleanTimerTick(object state)
        {
            _prioritizedQueue.BeginInvoke(() => Clean(false), 5);
        }

        private void Clean(bool force)
        {
            var now = DateTime.UtcNow;
            if (!force && now - _lastDeleteActivity < DeleteActivityTimeout)
                return;

            // ToList takes a snapshot first because removing entries while enumerating the
            // dictionary would throw. Opened items are skipped and stay for a later tick.
            foreach (var deleted in _items.Where(x => !x.IsOpened).ToList())
            {
                if (!IsDeletionRedundant(deleted))
                {
                    DoDelete(deleted);
                }
                _items.Remove(deleted);
            }
        }

        private bool IsDeletionRedundant(ProjectItem item)
        {
            // A stored item whose parent is not visible is dropped from the map without Delete
            // being called on it.
            return item is StoredProjectItem && !item.Parent.IsVisible;
        }

        private void DoDelete(ProjectItem projectItem)
        {
            projectItem.Delete();
            projectItem.SetParent(null);
        }

        public void Dispose()
        {
            _cleanTimer.Dispose();

            // Runs a forced clean with the largest int priority and waits for it, so pending items
            // that are not opened are handled before disposal finishes.
            _prioritizedQueue.Invoke(() => Clean(true), Int32.MaxValue);
        }

        /// <summary>
        /// Keeps a path-to-item dictionary and an item-to-path dictionary in step, so lookups work
        /// both ways. Enumeration yields the values of the path-keyed dictionary.
        /// </summary>
        private class ItemsContainer : IEnumerable<ProjectItem>
        {
            private readonly Dictionary<string, ProjectItem> _items = new Dictionary<string, ProjectItem>();
            private readonly Dictionary<ProjectItem, string> _itemsReversed = new Dictionary<ProjectItem, string>();

            public void Add(ProjectItem item, string fullPath)
            {
                _items[fullPath] = item;
                _itemsReversed[item] = fullPath;
            }

            public void Remove(ProjectItem item)
            {
                // Throws KeyNotFoundException if the item was never added or was already removed,
                // so callers remove only items they know are present.
                var fullPath = _itemsReversed[item];
                _items.Remove(fullPath);
                _itemsReversed.Remove(item);
            }

            public bool Contains(ProjectItem item)
            {
                return _itemsReversed.ContainsKey(item);
            }

            public bool TryGetProjectItem(string fullPath, out ProjectItem item)
            {
                return _items.TryGetValue(fullPath, out item);
            }

            public IEnumerator<ProjectItem> GetEnumerator()
            {
                return _items.Values.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
