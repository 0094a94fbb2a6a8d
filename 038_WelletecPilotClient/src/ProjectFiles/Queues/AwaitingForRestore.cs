/*
 * Holds project files that were just removed so that they can come back if the same full path
 * reappears within five seconds; otherwise they are deleted for good. Add marks the file hidden
 * and records its storage id in the repository, and TryRestore reverses both if the entry is still
 * fresh. A timer ticks every second and posts a sweep onto the prioritized queue. The sweep drops
 * stale entries and queues DeleteOutdated for each one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem;
using Welletec.Pilot.VisualElements.Tools;

namespace Welletec.Pilot.Client.ProjectFiles.Queues
{
    internal class AwaitingForRestore : IAwaitingForRestore, IDisposable
    {
        private readonly IVDriveProjectionsRepository _repository;
        private readonly Dictionary<string, AwaitingForRestoreItem> _items = new Dictionary<string, AwaitingForRestoreItem>();
        private readonly IPrioritizedQueue _prioritizedQueue;
        private readonly System.Threading.Timer _cleanTimer;

        private class AwaitingForRestoreItem
        {
            public ProjectFile ProjectFile { get; private set; }
            /// <summary>
            /// UTC time at which the file was added; IsOutdated compares it with the current time.
            /// </summary>
            public DateTime DateTime { get; private set; }

            public AwaitingForRestoreItem(ProjectFile projectFile, DateTime dateTime)
            {
                ProjectFile = projectFile;
                DateTime = dateTime;
            }

            public bool IsOutdated
            {
                // Strictly greater than five seconds: an item added at t is still restorable at
                // t+5s and outdated at t+6s.
                get { return DateTime.UtcNow - DateTime > TimeSpan.FromSeconds(5); }
            }
        }

        public AwaitingForRestore(IVDriveProjectionsRepository repository, IPrioritizedQueue prioritizedQueue)
        {
            _repository = repository;
            _prioritizedQueue = prioritizedQueue;
            
            _cleanTimer = new System.Threading.Timer(OnCleanTimerTick, null, 1000, 1000);
        }

        public void Add(string fullPath, ProjectFile projectFile)
        {
            _repository.AddAwaitingForRestore(projectFile.StorageItem.Id);
            // A second Add for the same path replaces the earlier entry, and its timestamp
            // restarts.
            _items[fullPath] = new AwaitingForRestoreItem(projectFile, DateTime.UtcNow);
            projectFile.SetHideFlag(HideFlags.AwaitingForRestore, true);
        }

        public bool TryRestore(string fullPath, out ProjectFile projectFile)
        {
            AwaitingForRestoreItem item;
            // A stale entry that the sweep has not reached yet is refused here, but it stays in
            // the dictionary for the sweep to delete.
            if (_items.TryGetValue(fullPath, out item) && !item.IsOutdated)
            {
                projectFile = item.ProjectFile;
                projectFile.SetHideFlag(HideFlags.AwaitingForRestore, false);
                _items.Remove(fullPath);
                _repository.RemoveAwaitingForRestore(projectFile.StorageItem.Id);
                return true;
            }
            projectFile = null;
            return false;
        }

        private void OnCleanTimerTick(object state)
        {
            try
            {
                _prioritizedQueue.BeginInvoke(() =>
                {
                    // ToList takes a snapshot so that entries can be removed from the dictionary
                    // during the loop.
                    foreach (var pair in _items.Where(x => x.Value.IsOutdated).ToList())
                    {
                        // Each queued deletion captures its own file. The entry is removed at
                        // once, so TryRestore fails for that path before the delete itself runs.
                        var toDelete = pair.Value.ProjectFile;
                        _prioritizedQueue.BeginInvoke(() =>
                        {
                            DeleteOutdated(toDelete);
                        }, 5);
                        _items.Remove(pair.Key);
                    }
                }, 5);
            }
            catch (Exception ex)
            {
                // Exceptions on the timer thread are rethrown on the UI dispatcher instead of
                // being lost.
                Application.Current.Dispatcher.RunAsync(() => { throw new TargetInvocationException(ex); }, DispatcherPriority.Normal);
            }
        }

        public void DeleteOutdated(ProjectFile projectFile)
        {
            projectFile.Delete();
            projectFile.SetParent(null);
            _repository.RemoveAwaitingForRestore(projectFile.StorageItem.Id);
        }

        public void Dispose()
        {
            // Stops further ticks before disposal; sweeps already posted to the queue still run.
            _cleanTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            _cleanTimer.Dispose();
        }
    }
}
