/*
 * Routes calls into the storage session through a private prioritized queue. Commands and incoming
 * item-state notifications are posted with BeginInvoke and return at once. Queries use Invoke,
 * store the session's answer in a captured local and return it after Invoke comes back. Lookups of
 * items, paths and storage paths use priority 1, and nearly everything else uses priority 4.
 * DoEvents and Dispose post an empty action so the caller waits on the queue. The property getters
 * are the exception and read the session directly.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Client.Common;
using Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask;
using Welletec.Pilot.Client.ECM;
using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Client.TasksNext;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.ClientCore.PilotStorage;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.SDK;
using Welletec.Pilot.VisualElements.Tools;
using IObject = Welletec.Pilot.ClientCore.IObject;
using AccessLevel = Welletec.Pilot.DataClasses.AccessLevel;

namespace Welletec.Pilot.Client.PilotStorage
{
    internal class PilotStorageSessionDispatcher : IPilotStorage, IPilotStorageInfo, IStorageDataObjectProvider, IProjectItemStateChangedNotifier, IProjectItemStateListener, IDisposable, IPathInfoProvider, IMounter
    {
        private readonly PilotStorageSession _session;
        private readonly PrioritizedQueue _queue;

        /// <summary>
        /// The queue is built first because the session takes it as a constructor argument. Both
        /// are owned here and disposed together in Dispose.
        /// </summary>
        public PilotStorageSessionDispatcher(IViewModelContext viewModelContext, IContextWrapper context, IDialogService dialogService, ITrayController trayController, IExceptionListener exceptionListener, IViewModelFactory viewModelFactory, IEventAggregator eventAggregator, string clientName, IChunkSizeStrategy chunkSizeStrategy, IDataProviderListenerFactory dataProviderListenerFactory, IFileToXpsConverter xpsConverter, ProjectItemStateChangedNotifier projectItemStateChangedNotifier)
        {
            _queue = new PrioritizedQueue(exceptionListener, new VirtualDriveThreadProfiler());
            _session = new PilotStorageSession(viewModelContext, context, dialogService, exceptionListener, _queue, viewModelFactory, eventAggregator, clientName, chunkSizeStrategy, dataProviderListenerFactory, xpsConverter, projectItemStateChangedNotifier);
        }

        #region IPilotStorage

        /// <summary>
        /// These getters bypass the queue and read the session on the calling thread.
        /// </summary>
        public string ClientName
        {
            get { return _session.ClientName; }
        }

        public bool IsMounted
        {
            get { return _session.IsMounted; }
        }

        public char? VirtualDriveLetter
        {
            get { return _session.VirtualDriveLetter; }
        }

        public IOpenedFilesMonitor OpenedFilesMonitor
        {
            get { return _session.OpenedFilesMonitor; }
        }

        public void Mount(Guid objId, MountTarget mountTarget, List<Guid> pathToShow, DateTime version)
        {
            // Returns before mounting happens. objId, the path list and the version are captured
            // by the lambda and read only when the queued action runs.
            _queue.BeginInvoke(() => _session.Mount(objId, mountTarget, pathToShow, version), 4);
        }

        public void Unmount(IEnumerable<string> fileNames)
        {
            // The enumerable is captured, not copied. A lazy sequence, or a list the caller
            // changes afterwards, is seen in whatever state it has when the action runs. The same
            // holds for every BeginInvoke wrapper below.
            _queue.BeginInvoke(() => _session.Unmount(fileNames), 4);
        }

        public void UnmountChildren(Guid parentId, IValidationCompleteToken deleteObjectValidationToken)
        {
            _queue.BeginInvoke(() => _session.UnmountChildren(parentId, deleteObjectValidationToken), 4);
        }

        public AccessLevel GetObjectAccess(string absolutePath)
        {
            var result = AccessLevel.None;
            // The method returns whatever the lambda assigned once Invoke has returned. None is
            // what remains if the lambda never assigns.
            _queue.Invoke(() => { result = _session.GetObjectAccess(absolutePath); }, 4);

            return result;
        }

        public AccessLevel GetObjectAccess(IObject objectForCalc)
        {
            var result = AccessLevel.None;
            _queue.Invoke(() => { result = _session.GetObjectAccess(objectForCalc); }, 4);

            return result;
        }

        /// <summary>
        /// Edit commands are posted and return immediately, so no result or session exception
        /// reaches the caller here. The queue was constructed with the exception listener for
        /// failures inside queued actions.
        /// </summary>
        public void CommitEditedFiles(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.CommitEditedFiles(filenames), 4);
        }

        public void RevertEditedFiles(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.RevertEditedFiles(filenames), 4);
        }

        public void DownloadFiles(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.DownloadFiles(filenames), 4);
        }

        public void DiscardFiles(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.DiscardFiles(filenames), 4);
        }

        public void GetLatestVersion(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.GetLatestVersion(filenames), 4);
        }

        /// <summary>
        /// Dialog requests are queued as well, so a dialog opens only when the queue reaches the
        /// action.
        /// </summary>
        public void ShowSharingSettingsDialog(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.ShowSharingSettingsDialog(filenames), 4);
        }

        public void ShowSharingSettingsDialog(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.ShowSharingSettingsDialog(objects), 4);
        }

        public void ShowHistoryDialog(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.ShowHistoryDialog(filenames), 4);
        }

        public void Subscribe(IEnumerable<string> fileNames)
        {
            _queue.BeginInvoke(() => _session.Subscribe(fileNames), 4);
        }

        public void Subscribe(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.Subscribe(objects), 4);
        }

        public void Unsubscribe(IEnumerable<string> fileNames)
        {
            _queue.BeginInvoke(() => _session.Unsubscribe(fileNames), 4);
        }

        public void Unsubscribe(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.Unsubscribe(objects), 4);
        }

        /// <summary>
        /// Lock and unlock return at once. A caller that reads state right afterwards may see it
        /// from before the lock is applied.
        /// </summary>
        public void LockFiles(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.LockFiles(filenames), 4);
        }

        public void LockFiles(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.LockFiles(objects), 4);
        }

        public void UnlockFiles(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.UnlockFiles(filenames), 4);
        }

        public void UnlockFiles(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.UnlockFiles(objects), 4);
        }

        /// <summary>
        /// Attachment to tasks and workflows is queued like the other commands. The type or
        /// template and the path list are held by the lambda until it runs.
        /// </summary>
        public void AttachToSimpleTask(INType type, IEnumerable<string> paths)
        {
            _queue.BeginInvoke(() => _session.AttachToSimpleTask(type, paths), 4);
        }

        public void SelectTemplateAndAttach(TemplateFolder folder, IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.SelectTemplateAndAttach(folder, filenames), 4);
        }

        public void AttachToTaskFromTemplate(Template template, IEnumerable<string> paths)
        {
            _queue.BeginInvoke(() => _session.AttachToTaskFromTemplate(template, paths), 4);
        }

        public bool IsSubscribed(IObject objectForCheck)
        {
            bool result = false;
            // Synchronous like GetObjectAccess, with false as the value when nothing is assigned.
            _queue.Invoke(() => { result = _session.IsSubscribed(objectForCheck); }, 4);

            return result;
        }

        public void AttachToWorkflow(INType type, IEnumerable<string> paths)
        {
            _queue.BeginInvoke(() => _session.AttachToWorkflow(type, paths), 4);
        }

        public void AddItemStateListener(IProjectItemStateListener listener)
        {
            // The listener is registered on the session asynchronously, so notifications handled
            // before this action runs may not reach it.
            _queue.BeginInvoke(() => _session.AddItemStateListener(listener), 4);
        }

        public void Publish(IEnumerable<string> filenames)
        {
            // Publishing, including the variant with a reason, is fire-and-forget at priority 4.
            _queue.BeginInvoke(() => _session.Publish(filenames), 4);
        }

        public void PublishWithReason(IEnumerable<string> filenames, string reason)
        {
            _queue.BeginInvoke(() => _session.PublishWithReason(filenames, reason), 4);
        }

        public void AppendPublish(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.AppendPublish(filenames), 4);
        }

        public void UpdateFilesAttributes(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.UpdateFilesAttributes(filenames), 4);
        }

        public void ShowPropertiesDialog(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.ShowPropertiesDialog(filenames), 4);
        }

        public void ShowPropertiesDialog(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.ShowPropertiesDialog(objects), 4);
        }

        public void ShowChatDialog(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.ShowChatDialog(filenames), 4);
        }

        public void ShowChatDialog(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.ShowChatDialog(objects), 4);
        }

        public ProjectItem GetProjectItem(string path)
        {
            ProjectItem result = null;
            // Item and path lookups use priority 1, unlike the priority 4 of commands and
            // notifications.
            _queue.Invoke(() => { result = _session.GetProjectItem(path); }, 1);

            return result;
        }

        public PathInfo GetPathInfo(string relativePath)
        {
            PathInfo result = null;
            // The null-conditional call yields null instead of throwing when _session is null.
            _queue.Invoke(() => { result = _session?.GetPathInfo(relativePath); }, 1);

            return result;
        }

        public PathInfo GetPathInfo(List<Guid> path)
        {
            PathInfo result = null;
            _queue.Invoke(() => { result = _session?.GetPathInfo(path); }, 1);

            return result;
        }

        public void NotifyFilesCleared(IEnumerable<Guid> fileIds)
        {
            // Unlike the notifications below, this one uses Invoke, so the caller waits for the
            // session to handle the cleared ids.
            _queue.Invoke(() => { _session.NotifyFilesCleared(fileIds); }, 4);
        }

        public void Dispose()
        {
            // Keep this order: the session took _queue in its constructor, so the queue is
            // disposed only after the session. The actions already queued for the session run
            // before it is disposed.
            _queue.Invoke(() => { }, VirtualDriveQueuePriority.MIN_PRIORITY);
            _session.Dispose();
            _queue.Dispose();
        }

        #endregion

        #region IPilotStorageInfo

        public string GetStoragePath()
        {
            string result = string.Empty;
            // Starts as an empty string, but the null-conditional call can replace it with null.
            _queue.Invoke(() => { result = _session?.GetStoragePath(); }, 1);

            return result;
        }

        public string GetStoragePath(Guid objId)
        {
            string result = string.Empty;
            _queue.Invoke(() => { result = _session?.GetStoragePath(objId); }, 1);

            return result;
        }

        #endregion

        #region IProjectItemStateProvider

        public IStorageDataObject GetStorageItem(string absolutePath)
        {
            IStorageDataObject result = null;
            // Synchronous at priority 1, like GetProjectItem, returning null if nothing is
            // assigned.
            _queue.Invoke(() => { result = _session.GetStorageItem(absolutePath); }, 1);

            return result;
        }

        #endregion

        #region IProjectItemStateListener

        /// <summary>
        /// The dispatcher is itself a state listener. Each notification is forwarded to the session
        /// through the queue at priority 4, so it is handled in the same queue as user commands and
        /// not on the notifying thread.
        /// </summary>
        public void FileAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            _queue.BeginInvoke(() => _session.FileAdded(id, path, state, trigger, shown), 4);
        }

        public void FileRemoved(Guid id, string path, NotificationTrigger trigger, bool shown)
        {
            _queue.BeginInvoke(() => _session.FileRemoved(id, path, trigger, shown), 4);
        }

        public void FileEdited(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            _queue.BeginInvoke(() => _session.FileEdited(id, path, state, trigger, shown), 4);
        }

        public void DirectoryAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            _queue.BeginInvoke(() => _session.DirectoryAdded(id, path, state, trigger, shown), 4);
        }

        public void DirectoryRemoved(Guid id, string path, NotificationTrigger trigger, bool shown)
        {
            _queue.BeginInvoke(() => _session.DirectoryRemoved(id, path, trigger, shown), 4);
        }

        public void FileStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger, bool shown)
        {
            _queue.BeginInvoke(() => _session.FileStateChanged(id, path, newState, trigger, shown), 4);
        }

        public void DirectoryStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger, bool shown)
        {
            _queue.BeginInvoke(() => _session.DirectoryStateChanged(id, path, newState, trigger, shown), 4);
        }


        #endregion

        public void DoEvents()
        {
            // Posts an empty action with the largest int priority and waits for it. This gives
            // callers a synchronous round trip through the queue.
            _queue.Invoke(() => { }, Int32.MaxValue);
        }

        public void CopyLinkToClipboard(IEnumerable<string> filenames)
        {
            // Fire-and-forget. The string and IObject overloads differ only in which session
            // overload they reach, which also holds for Freeze and Unfreeze.
            _queue.BeginInvoke(() => _session.CopyLinkToClipboard(filenames), 4);
        }

        public void CopyLinkToClipboard(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.CopyLinkToClipboard(objects), 4);
        }

        public void Freeze(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.Freeze(filenames), 4);
        }

        public void Freeze(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.Freeze(objects), 4);
        }

        public void Unfreeze(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.Unfreeze(filenames), 4);
        }

        public void Unfreeze(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.Unfreeze(objects), 4);
        }
    }
}
