/*
 * Tracks project items opened through the virtual drive, keyed by an open id, and raises a weakly
 * held change event whenever an id is added or removed. Adding or removing also opens or closes
 * the item's handle for that id, so the dictionary and each item's handles change together.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Welletec.Pilot.Common;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;
using Welletec.Pilot.VirtualFileSystem.Utils;

namespace Welletec.Pilot.VirtualFileSystem
{
    internal class OpenedFilesMonitor : IOpenedFilesMonitorController, IOpenedFilesMonitor
    {
        private readonly IPilotStorage _storage;
        private readonly ConcurrentDictionary<long, ProjectItem> _openedFiles = new ConcurrentDictionary<long, ProjectItem>();
        private readonly FastSmartWeakEventThreadSafe<EventHandler> _evOpenedFileNamesChanged = new FastSmartWeakEventThreadSafe<EventHandler>();

        public OpenedFilesMonitor(IPilotStorage storage)
        {
            _storage = storage;
        }

        public ProjectItem this[long id] => _openedFiles.TryGetValue(id, out var item) ? item: null;

        public event EventHandler OpenedFileNamesChanged
        {
            add { _evOpenedFileNamesChanged.Add(value); }
            remove { _evOpenedFileNamesChanged.Remove(value); }
        }

        public string[] GetOpenedFileNames()
        {
            // Lists only items that implement IOpenedFileMonitorVisible. Distinct collapses an
            // item that is open under several ids to a single absolute path.
            return _openedFiles.Select(x => x.Value).OfType<IOpenedFileMonitorVisible>()
                .Select(x => PathConverter.GetAbsolutePath(x.FullPath, _storage)).Distinct().ToArray();
        }

        public void AddOpenedFile(long id, ProjectItem projectItem)
        {
            // A duplicate id keeps the existing entry, opens no handle and raises no event.
            if (!_openedFiles.TryAdd(id, projectItem))
                return;
            projectItem.OpenHandle(id);
            _evOpenedFileNamesChanged.Raise(this, EventArgs.Empty);
        }

        public void RemoveOpenedFile(long id)
        {
            if (!_openedFiles.TryRemove(id, out var projectItem))
                return;
            projectItem.CloseHandle(id);
            _evOpenedFileNamesChanged.Raise(this, EventArgs.Empty);
        }

        public bool ContainsKey(long openId)
        {
            return _openedFiles.ContainsKey(openId);
        }

        public long FindFreeId()
        {
            // Scans linearly for the lowest unused id; for example, with 1, 2 and 4 in use, it
            // returns 3.
            for (long i = 1; i < long.MaxValue; ++i)
            {
                if (!ContainsKey(i))
                {
                    return i;
                }
            }
            return -1;
        }

        public void Clear()
        {
            // ConcurrentDictionary allows removal during enumeration. Each entry closes its handle
            // and raises the event once.
            foreach (var file in _openedFiles)
            {
                RemoveOpenedFile(file.Key);
            }
        }
    }
}
