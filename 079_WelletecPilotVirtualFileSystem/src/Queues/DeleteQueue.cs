using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem.Queues
{
    /// <summary>
    /// Deletes on the drive wait a moment: the item is hidden at once and deleted once no delete
    /// came for 5 seconds and it is closed, so an editor that deletes a file and writes it anew
    /// (TryRestoreFile) keeps the same Pilot object. A temporary file with DeleteContent goes at
    /// once.
    /// </summary>
    public class DeleteQueue : IDeleteQueue
    {
        private static readonly TimeSpan DeleteActivityTimeout = TimeSpan.FromSeconds(5);

        private static readonly TimeSpan CleanPeriod = TimeSpan.FromSeconds(1);

        private readonly IPrioritizedQueue _prioritizedQueue;

        private readonly System.Threading.Timer _cleanTimer;

        private readonly Dictionary<string, ProjectItem> _items = new Dictionary<string, ProjectItem>();

        private DateTime _lastDeleteActivity = DateTime.MaxValue;

        public DeleteQueue(IPrioritizedQueue prioritizedQueue)
        {
            _prioritizedQueue = prioritizedQueue;
            _cleanTimer = new System.Threading.Timer(_ => _prioritizedQueue.BeginInvoke(() => Clean(false), VirtualDriveQueuePriority.CLEAN_PRIORITY), null, CleanPeriod, CleanPeriod);
        }

        public void Delete(ProjectItem item, DeleteMode deleteMode)
        {
            var path = item.FullPath;
            item.SetHideFlag(HideFlags.MarkedAsDeleted, true, NotificationMode.Notify);
            if (deleteMode == DeleteMode.DeleteContent && !(item is StoredProjectItem))
            {
                DoDelete(item);
            }
            else if (!_items.ContainsValue(item))
            {
                _items[path] = item;
            }
            _lastDeleteActivity = DateTime.UtcNow;
        }

        public bool TryRestoreFile(string fullPath, out ProjectFile projectFile)
        {
            projectFile = null;
            if (!_items.TryGetValue(fullPath, out var item) || !(item is ProjectFile file))
                return false;
            _items.Remove(fullPath);
            file.SetHideFlag(HideFlags.MarkedAsDeleted, false, NotificationMode.Notify);
            projectFile = file;
            return true;
        }

        private void Clean(bool force)
        {
            if (!force && DateTime.UtcNow - _lastDeleteActivity < DeleteActivityTimeout)
                return;
            foreach (var pair in _items.Where(x => !x.Value.IsOpened).ToList())
            {
                _items.Remove(pair.Key);
                // A stored item whose folder is gone as well goes with its folder.
                if (pair.Value is StoredProjectItem && pair.Value.Parent?.IsVisible == false)
                    continue;
                DoDelete(pair.Value);
            }
        }

        private static void DoDelete(ProjectItem item)
        {
            var parent = item.Parent;
            item.Delete();
            parent?.RemoveChild(item, NotificationMode.Notify);
        }

        public void Dispose()
        {
            _cleanTimer.Dispose();
            _prioritizedQueue.Invoke(() => Clean(true), VirtualDriveQueuePriority.MAX_PRIORITY);
        }
    }
}
