using System;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.VirtualFileSystem.ProjectItems
{
    /// <summary>
    /// A folder's children by name. Names are case-insensitive; a child whose desired name is taken
    /// gets one the strategy makes, and gets its own back once it is freed.
    /// </summary>
    public class ProjectItemCollection
    {
        private readonly IResolveConflictStrategy _resolveConflictStrategy;

        private readonly Dictionary<string, ProjectItem> _nameTable = new Dictionary<string, ProjectItem>(StringComparer.InvariantCultureIgnoreCase);

        private readonly Dictionary<ProjectItem, string> _names = new Dictionary<ProjectItem, string>();

        private readonly List<ProjectItem> _conflictedItems = new List<ProjectItem>();

        /// <summary>
        /// Items whose rename waits for their last handle to close.
        /// </summary>
        private readonly HashSet<ProjectItem> _awaitingForInvalidateName = new HashSet<ProjectItem>();

        public ProjectItemCollection(IResolveConflictStrategy resolveConflictStrategy)
        {
            _resolveConflictStrategy = resolveConflictStrategy;
        }

        public ProjectItem this[string name] => name != null && _nameTable.TryGetValue(name, out var item) ? item : null;

        public string GetName(ProjectItem projectItem)
        {
            return _names.TryGetValue(projectItem, out var name) ? name : null;
        }

        public IReadOnlyCollection<ProjectItem> All()
        {
            return _nameTable.Values;
        }

        /// <summary>
        /// A hidden item, an item already here or one without a name is not added.
        /// </summary>
        public void Add(ProjectItem item, NotificationTrigger trigger, NotificationMode notificationMode)
        {
            if (_names.ContainsKey(item) || !item.IsVisible)
                return;
            var desiredName = item.GetDesiredName();
            if (string.IsNullOrEmpty(desiredName))
                return;
            AddName(item, desiredName, trigger, notificationMode);
        }

        public void Remove(ProjectItem item, NotificationMode notificationMode)
        {
            Hide(item, notificationMode);
            _conflictedItems.Remove(item);
            _awaitingForInvalidateName.Remove(item);
        }

        public void Hide(ProjectItem item, NotificationMode notificationMode)
        {
            var name = GetName(item);
            if (name != null)
                RemoveName(name, notificationMode, true);
        }

        public void InvalidateName(ProjectItem projectItem, bool ignoreOpenedHandle)
        {
            InvalidateName(projectItem, ignoreOpenedHandle, true);
        }

        public void OnClosed(ProjectItem item)
        {
            if (_awaitingForInvalidateName.Remove(item))
                InvalidateName(item, false);
        }

        private void InvalidateName(ProjectItem projectItem, bool ignoreOpenedHandle, bool resolveConflicts)
        {
            var oldName = GetName(projectItem);
            if (oldName == null)
                return;
            var name = projectItem.GetDesiredName();
            if (oldName == name)
                return;
            // An open item keeps its name until it is closed, unless the caller renames it itself.
            if (!ignoreOpenedHandle && (projectItem.IsOpened || !projectItem.DemandMove()))
            {
                _awaitingForInvalidateName.Add(projectItem);
                return;
            }
            RemoveName(oldName, NotificationMode.Notify, resolveConflicts);
            if (!string.IsNullOrEmpty(name))
                AddName(projectItem, name, NotificationTrigger.Update, NotificationMode.Notify);
        }

        private void AddName(ProjectItem item, string desiredName, NotificationTrigger trigger, NotificationMode notificationMode)
        {
            var name = desiredName;
            if (_nameTable.ContainsKey(desiredName))
            {
                _conflictedItems.Add(item);
                var index = 1;
                do
                {
                    name = _resolveConflictStrategy.ResolveName(index++, desiredName, item.IsDirectory);
                } while (_nameTable.ContainsKey(name));
            }
            _nameTable[name] = item;
            _names[item] = name;
            if (notificationMode == NotificationMode.Notify)
                item.NotifyItemAdded(trigger);
        }

        private void RemoveName(string name, NotificationMode notificationMode, bool resolveConflicts)
        {
            if (_nameTable.TryGetValue(name, out var removed))
            {
                if (notificationMode == NotificationMode.Notify)
                    removed.NotifyItemRemoved(NotificationTrigger.Update);
                _nameTable.Remove(name);
                _names.Remove(removed);
            }
            if (!resolveConflicts)
                return;
            // A freed name may go back to the item that wanted it.
            foreach (var conflicted in _conflictedItems.ToList())
            {
                _conflictedItems.Remove(conflicted);
                InvalidateName(conflicted, false, false);
            }
        }
    }

    /// <summary>
    /// Resolves a clash by an index before the extension: "plan.dwg" gives "plan (1).dwg"; a folder
    /// "Docs" gives "Docs (1)".
    /// </summary>
    public class AddIndexStrategy : IResolveConflictStrategy
    {
        public string ResolveName(int conflictIndex, string desiredName, bool isDirectory = false)
        {
            var extension = isDirectory ? string.Empty : System.IO.Path.GetExtension(desiredName);
            var name = desiredName.Substring(0, desiredName.Length - extension.Length);
            return $"{name} ({conflictIndex}){extension}";
        }
    }
}
