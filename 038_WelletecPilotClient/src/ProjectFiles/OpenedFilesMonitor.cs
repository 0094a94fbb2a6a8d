/*
 * Tracks which project items are open, keyed by a numeric open id, and pushes the list of their
 * absolute paths to subscribed listeners whenever the indexer setter, AddOpenedFile or
 * RemoveOpenedFile changes the set. Every member locks on the instance, so the map and the
 * notifier are used by one thread at a time, and listeners are called while that lock is still
 * held. Names are resolved through the storage given to the constructor, so what listeners receive
 * depends on whether the drive is mounted at that moment.
 */
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.Client.ProjectFiles.Tools;
using Welletec.Pilot.Client.ProjectFiles.VirtualFileSystem;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Client.ProjectFiles
{
    class OpenedFilesMonitor:IOpenedFilesMonitor
    {
        private readonly IPilotStorage _storage;
        private readonly Dictionary<long, ProjectItem> _openedFiles = new Dictionary<long, ProjectItem>();
        private readonly Notifier<string> _notifier = new Notifier<string>();

        public OpenedFilesMonitor(IPilotStorage storage)
        {
            _storage = storage;
        }

        public ProjectItem this[long id]
        {
            get
            {
                ProjectItem projectItem;
                lock (this)
                {
                    _openedFiles.TryGetValue(id, out projectItem);
                }
                return projectItem;
            }
            set
            {
                lock (this)
                {
                    // Adds or overwrites the entry without calling OpenHandle, unlike
                    // AddOpenedFile, but still notifies listeners.
                    _openedFiles[id] = value;
                    _notifier.Notify(OpenedFileNames);
                }
            }
        }

        public void Subscribe(IListener<string> listener)
        {
            lock (this)
            {
                _notifier.Subscribe(listener);
            }
        }

        public string[] OpenedFileNames
        {
            get
            {
                lock (this)
                {
                    // Only items that implement IOpenedFileMonitorVisible are listed.
                    // GetAbsolutePath returns null while the drive is unmounted, and Distinct
                    // folds two open ids on the same file, or all of those nulls, into a single
                    // entry.
                    return (_openedFiles.Values.OfType<IOpenedFileMonitorVisible>()
                            .Select(x => PathConverter.GetAbsolutePath(x.FullPath, _storage))
                            .Distinct()).ToArray();
                }
            }
        }

        public void AddOpenedFile(long id, ProjectItem projectItem)
        {
            lock (this)
            {
                // The handle is opened before Add, and a duplicate id makes Add throw an
                // ArgumentException.
                projectItem.OpenHandle(id);
                _openedFiles.Add(id, projectItem);
                _notifier.Notify(OpenedFileNames);
            }
        }

        public void RemoveOpenedFile(long id)
        {
            lock (this)
            {
                // An unknown id throws KeyNotFoundException here, before CloseHandle or any
                // notification.
                ProjectItem projectItem = _openedFiles[id];
                projectItem.CloseHandle();
                _openedFiles.Remove(id);
                _notifier.Notify(OpenedFileNames);
            }
        }

        public bool ContainsKey(long openId)
        {
            bool result;
            lock (this)
            {
                result = _openedFiles.ContainsKey(openId);
            }
            return result;
        }

        public void Clear()
        {
            lock (this)
            {
                // Empties the map without closing handles or notifying listeners.
                _openedFiles.Clear();
            }
        }
    }
}
