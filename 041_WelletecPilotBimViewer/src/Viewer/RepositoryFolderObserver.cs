/*
 * Keeps a live map of every data object under a root folder. It subscribes to the root and then to
 * each child id the first time that id appears, so the subscription follows the folder tree. Each
 * incoming object is stored, or dropped when it is permanently deleted, in the recycle bin or
 * forbidden. Listeners get one DataObjectsUpdated event per burst, posted at background priority.
 * Updates must arrive on the dispatcher thread, where the map is used without locks, and changing
 * the root or disposing ends the subscription and clears the gathered state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Welletec.Pilot.BimViewer.Controls.Tools;
using Welletec.Pilot.BimViewer.Data;
using Welletec.Pilot.SDK;
using Welletec.Pilot.SDK.Automation;
using ObjectState = Welletec.Pilot.DataClasses.ObjectState;

namespace Welletec.Pilot.BimViewer.Viewer
{
    class RepositoryFolderObserver : IRepositoryFolderObserver
    {
        private readonly IObjectsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;

        private readonly Dictionary<Guid, IDataObject> _allDataObjectsInsideFolder = new Dictionary<Guid, IDataObject>();
        /// <summary>
        /// Ids already subscribed to. Add returns false for a known id, which keeps a child from
        /// being subscribed twice when its parent updates again.
        /// </summary>
        private readonly HashSet<Guid> _seenChildIds = new HashSet<Guid>();

        private IDataObject _rootFolder;
        /// <summary>
        /// Set while an event is queued, so a burst of updates collapses into one notification.
        /// </summary>
        private volatile bool _notificationScheduled;
        private IDisposable _subscription;

        public RepositoryFolderObserver(IObjectsRepository repository, IContextThreadDispatcher dispatcher)
        {
            _repository = repository;
            _dispatcher = dispatcher;
        }

        public void SetRootFolder(IDataObject rootFolder)
        {
            // On the first call nothing is subscribed and Unsubscribe returns early, so the seen
            // ids are cleared again below.
            Unsubscribe();

            _rootFolder = rootFolder;

            _seenChildIds.Clear();
            _subscription = _repository
                .SubscribeObjects(new[] { _rootFolder.Id })
                .Expand(o =>
                {
                    var expandList = o.Children
                        .Where(id => _seenChildIds.Add(id)).ToArray();

                    // An empty observable ends this branch when no new children appeared.
                    return expandList.Length == 0
                        ? Observable.Empty<IDataObject>()
                        : _repository.SubscribeObjects(expandList);
                })
                .Subscribe(UpdateData);
        }

        public IEnumerable<IDataObject> EnumerateAllDataObjectsInsideFolder()
        {
            return _allDataObjectsInsideFolder.Values;
        }

        public bool TryGetDataObjectById(Guid id, out IDataObject dataObject)
        {
            return _allDataObjectsInsideFolder.TryGetValue(id, out dataObject);
        }

        public event EventHandler DataObjectsUpdated;

        public void Dispose()
        {
            Unsubscribe();
        }

        private void UpdateData(IDataObject dataObject)
        {
            if (Thread.CurrentThread.ManagedThreadId != _dispatcher.ThreadId)
            {
                throw new InvalidOperationException("RepositoryFolderObserver expects that data object updates come on UI thread");
            }

            UpdateDataCore(dataObject);
            ScheduleNotifyDataObjectsUpdated(System.Windows.Threading.DispatcherPriority.Background);
        }

        private void UpdateDataCore(IDataObject dataObject)
        {
            if (dataObject.ObjectStateInfo.State == ObjectState.DeletedPermanently
                || dataObject.ObjectStateInfo.State == ObjectState.InRecycleBin
                || dataObject.IsForbidden())
            {
                // Removing an id that is not in the map does nothing, so repeated deletion notices
                // are harmless.
                _allDataObjectsInsideFolder.Remove(dataObject.Id);
                return;
            }

            _allDataObjectsInsideFolder[dataObject.Id] = dataObject;
        }

        private void ScheduleNotifyDataObjectsUpdated(System.Windows.Threading.DispatcherPriority dispatcherPriority)
        {
            if (_notificationScheduled)
            {
                return;
            }

            _notificationScheduled = true;

            _dispatcher.BeginInvoke(() =>
            {
                DataObjectsUpdated?.Invoke(this, EventArgs.Empty);
                // The flag is cleared only after the handlers run, so changes made during the
                // handlers do not schedule another event.
                _notificationScheduled = false;
            }, dispatcherPriority);
        }

        private void Unsubscribe()
        {
            if (_subscription == null)
            {
                return;
            }

            _allDataObjectsInsideFolder.Clear();
            _seenChildIds.Clear();
            _subscription.Dispose();
            _subscription = null;
        }
    }
}
