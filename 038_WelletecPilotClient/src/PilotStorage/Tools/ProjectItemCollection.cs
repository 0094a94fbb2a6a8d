/*
 * Gives each visible project item a unique, case-insensitive name, keeping a name-to-item table
 * and its inverse. Stored items are also indexed by storage id. When a desired name is taken, the
 * item gets a name from the conflict strategy and is listed as conflicted. Every name removal that
 * resolves conflicts re-checks those items, so they can take back their desired names once free. A
 * rename of an opened item is put off until OnClosed, unless the caller ignores the open handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    // ProjectFile and ProjectFolder can have conflict names at the same time
    public class ProjectItemCollection
    {
        private readonly IResolveConflictStrategy _resolveConflictStrategy;
        /// <summary>
        /// The comparer makes names differing only in case collide; for example, a second item
        /// wanting "A.txt" conflicts with an existing "a.txt".
        /// </summary>
        private readonly Dictionary<string, ProjectItem> _nameTable = new Dictionary<string, ProjectItem>(StringComparer.InvariantCultureIgnoreCase);
        private readonly Dictionary<ProjectItem, string> _nameTableInversed = new Dictionary<ProjectItem, string>();
        private readonly Dictionary<Guid, StoredProjectItem> _storedItems = new Dictionary<Guid, StoredProjectItem>();
        private readonly List<ProjectItem> _conflictedItems = new List<ProjectItem>();
        /// <summary>
        /// Items whose rename was put off because they were opened; OnClosed retries them.
        /// </summary>
        private readonly HashSet<ProjectItem> _awaitingForInvalidateName = new HashSet<ProjectItem>();

        public ProjectItemCollection(IResolveConflictStrategy resolveConflictStrategy)
        {
            _resolveConflictStrategy = resolveConflictStrategy;
        }

        public bool IsEmpty => !_nameTable.Any();

        public ProjectItem this[string name] => _nameTable.TryGetValue(name, out var value) ? value : null;

        public StoredProjectItem this[Guid id] => _storedItems.TryGetValue(id, out var value) ? value : null;

        public string GetName(ProjectItem projectItem)
        {
            return _nameTableInversed.TryGetValue(projectItem, out var name) ? name : null;
        }

        public void InvalidateName(ProjectItem projectItem, bool ignoreOpenedHandle)
        {           
            InvalidateName(projectItem, ignoreOpenedHandle, true);
        }

        private void InvalidateName(ProjectItem projectItem, bool ignoreOpenedHandle, bool resolveConflicts)
        {
            var oldName = GetName(projectItem);
            // Items without a current name are not tracked here, so they are never renamed.
            if (oldName == null)
            {
                return;
            }

            var name = projectItem.GetDesiredName();
            if (oldName == name)
            {
                return;
            }

            // DemandMove is asked only for items that are not opened. ignoreOpenedHandle forces
            // the rename even when the item is opened or the move is refused.
            if ((!projectItem.IsOpened && projectItem.DemandMove()) || ignoreOpenedHandle)
            {
                RemoveName(oldName, resolveConflicts, NotificationMode.Notify);
                // An empty desired name removes the item's name without adding a new one.
                if (!string.IsNullOrEmpty(name))
                {
                    AddName(projectItem, name, NotificationTrigger.Update, NotificationMode.Notify);
                }
            }
            else
            {
                _awaitingForInvalidateName.Add(projectItem);
            }
        }

        public void Add(ProjectItem item, NotificationTrigger trigger, NotificationMode notificationMode)
        {
            // Items already present, and hidden items, are skipped.
            if (Exists(item) || !item.IsVisible)
            {
                return;
            }

            AddName(item, trigger, notificationMode);
            // A stored item is indexed by id even if its desired name is empty and it gets no
            // name.
            if (item is StoredProjectItem stored)
            {
                _storedItems[stored.StorageItem.Id] = stored;
            }
        }

        public void Remove(ProjectItem item, NotificationMode notificationMode)
        {
            // Hide drops only the name; this overload also forgets the storage id.
            Hide(item, notificationMode);
          
            if (item is StoredProjectItem stored)
            {
                _storedItems.Remove(stored.StorageItem.Id);
            }
        }

        public void Hide(ProjectItem item, NotificationMode notificationMode)
        {
            var name = GetName(item);
            if (name != null)
            {
                RemoveName(name, true, notificationMode);
            }
        }

        public void Remove(Guid id)
        {
            if (_storedItems.TryGetValue(id, out var stored))
            {
                Remove(stored, NotificationMode.Notify);
            }
        }

        public void OnClosed(ProjectItem item)
        {
            if (_awaitingForInvalidateName.Contains(item))
            {
                _awaitingForInvalidateName.Remove(item);
                InvalidateName(item, false);
            }
        }

        public IReadOnlyCollection<ProjectItem> All()
        {
            // Returns the table's live value collection, which changes as items are added or
            // removed.
            return _nameTable.Values;
        }

        public IEnumerable<Guid> GetIds()
        {
            return _storedItems.Keys;
        }

        public bool ContainsId(Guid id)
        {
            return _storedItems.ContainsKey(id);
        }

        private void AddName(ProjectItem item, NotificationTrigger trigger, NotificationMode notificationMode)
        {
            var desiredName = item.GetDesiredName();
            if (!string.IsNullOrEmpty(desiredName))
            {
                AddName(item, desiredName, trigger, notificationMode);
            }
        }

        private void AddName(ProjectItem item, string desiredName, NotificationTrigger trigger, NotificationMode notificationMode)
        {
            // A free name is used directly. A taken one puts the item in the conflicted list under
            // a generated name.
            if (!_nameTable.ContainsKey(desiredName))
            {
                AddToNameTable(item, desiredName, trigger, notificationMode);
            }
            else
            {
                _conflictedItems.Add(item);
                var conflictName = GetConflictName(desiredName);
                AddToNameTable(item, conflictName, trigger, notificationMode);
            }
        }

        private void RemoveName(string name, bool resolveConflicts, NotificationMode notificationMode)
        {
            RemoveNameFromNameTable(name, notificationMode);

            if (resolveConflicts)
            {
                // A copy of the list is walked, because each item is removed from it and may be
                // added back when its desired name is still taken. Passing false stops this
                // re-check from starting further re-checks.
                foreach (var conflictedItem in _conflictedItems.ToList())
                {
                    _conflictedItems.Remove(conflictedItem);                   
                    // A conflicted item's current name differs from its desired one, so this tries
                    // to move it back to the desired name, which may now be free.
                    InvalidateName(conflictedItem, false, false);                        
                }
            }
        }

        private void AddToNameTable(ProjectItem item, string name, NotificationTrigger trigger, NotificationMode notificationMode)
        {
            _nameTable[name] = item;
            _nameTableInversed[item] = name;
            if (notificationMode == NotificationMode.Notify)
                item.NotifyItemAdded(trigger);
        }

        private void RemoveNameFromNameTable(string name, NotificationMode notificationMode)
        {
            if (_nameTable.TryGetValue(name, out var removedItem))
            {
                if (notificationMode == NotificationMode.Notify)
                    removedItem.NotifyItemRemoved(NotificationTrigger.Update);
                _nameTable.Remove(name);
                _nameTableInversed.Remove(removedItem);
            }
        }

        private string GetConflictName(string desiredName)
        {
            // Tries indexes 1, 2, 3 and so on with the strategy, and returns the first name not in
            // the table.
            int index = 1;
            while (true)
            {
                // ReSharper disable once AssignNullToNotNullAttribute
                var tryName = _resolveConflictStrategy.ResolveName(index, desiredName);
                if (!_nameTable.ContainsKey(tryName))
                {
                    return tryName;
                }

                ++index;
            }
        }

        private bool Exists(ProjectItem item)
        {
            if (_nameTableInversed.ContainsKey(item))
            {
                return true;
            }

            if (item is StoredProjectItem stored)
            {
                // A stored item also counts as present when another object with the same storage
                // id is indexed and holds a name.
                return _storedItems.ContainsKey(stored.StorageItem.Id) && _nameTable.Values.OfType<StoredProjectItem>().Any(x => x.StorageItem.Id == stored.StorageItem.Id);
            }

            return false;
        }
    }
}
