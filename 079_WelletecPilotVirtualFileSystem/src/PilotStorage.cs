/*
 * Exposes a mountable virtual file storage through one object that stays valid across mount and
 * unmount. The constructor picks a state-change notifier for the current OS and subscribes the
 * listeners built by the injected factory. Mount builds a PilotStorageSession and wraps it in a
 * PilotStorageSessionDispatcher driven by the repository's prioritized queue. Almost every other
 * member calls CheckMount and then forwards to that dispatcher, so the storage must be mounted
 * before those calls. Unmount and Dispose release the dispatcher, and Dispose also disposes the
 * listeners. The notifier and the listener list outlive any single session, so listeners stay
 * subscribed across remounts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem
{
    /// <summary>
    /// Implements many narrow interfaces on one instance, so callers holding different interfaces
    /// all reach the same current session. Several members are explicit implementations, which
    /// avoids clashes such as the session-wide public Mount and Unmount versus IMounter.Mount and
    /// IPilotStorage.Unmount.
    /// </summary>
    public class PilotStorage : IPilotStorageMounter, IPilotStorage, IPilotStorageInfo, IStorageObjectProvider, IProjectItemStateChangedNotifier, IProjectItemStateListener, IDisposable, IPathInfoProvider, IMounter
    {
        private readonly IVirtualFileSystemFactory _virtualFileSystemFactory;
        private readonly IPlatformSpecifics _platformSpecifics;
        private readonly IExceptionListener _exceptionListener;
        /// <summary>
        /// Created once in the constructor and handed to every session built by Mount. Listener
        /// subscriptions therefore belong to this object, not to a session.
        /// </summary>
        private readonly ProjectItemStateChangedNotifier _projectItemStateChangedNotifier;
        private readonly string _clientName;
        /// <summary>
        /// The raw session from the latest Mount. It is read directly only by
        /// GetVDriveProjectionsRepository and GetDispatcher. Unmount does not clear it.
        /// </summary>
        private PilotStorageSession _storageSession;
        /// <summary>
        /// Dispatcher wrapping _storageSession; most forwarding goes through it. A null value means
        /// unmounted, which is the single test used by CheckMount and IsMounted.
        /// </summary>
        private PilotStorageSessionDispatcher _session;
        /// <summary>
        /// Listeners created by the factory and owned by this instance; Dispose disposes and clears
        /// them.
        /// </summary>
        private readonly List<IProjectItemStateListener> _projectItemStateListeners;

        public PilotStorage(IVirtualFileSystemFactory virtualFileSystemFactory,
            IPlatformSpecifics platformSpecifics,
            IExceptionListener exceptionListener,
            IProjectItemStateListenerFactory projectItemStateListenerFactory, string clientName)
        {
            // On Windows a plain notifier is used. Elsewhere the Linux notifier is given this
            // instance, which itself implements IProjectItemStateListener and forwards
            // notifications to the current session.
            _projectItemStateChangedNotifier = System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? new ProjectItemStateChangedNotifier() : new ProjectItemStateChangedNotifierLinux(this);
            _virtualFileSystemFactory = virtualFileSystemFactory;
            _platformSpecifics = platformSpecifics;
            _exceptionListener = exceptionListener;
            _clientName = clientName;
            // The factory's sequence is materialized once, so the instances subscribed below are
            // the same ones Dispose later disposes.
            _projectItemStateListeners = projectItemStateListenerFactory.CreateListeners(this).ToList();
            foreach (var listener in _projectItemStateListeners)
            {
                AddItemStateListener(listener);
            }
        }

        /// <summary>
        /// Mapping of files from the data model <see cref="IContextWrapper"/> to the file system
        /// </summary>
        public void Mount(IContextWrapper context, IChunkSizeStrategy chunkSizeStrategy, IEcmStorageController ecmStorageController, IPilotStorageDialogService dialogService)
        {
            // Mounting again without Unmount first disposes the previous dispatcher, then replaces
            // both session fields.
            _session?.Dispose();
            // The cast throws InvalidCastException if the context's repository does not implement
            // IVDriveProjectionsRepository. That happens before any field changes, although the
            // old dispatcher is already disposed by then.
            var repository = (IVDriveProjectionsRepository)context.GetRepository();
            var prioritizedQueue = repository.Queue;
            // The session must exist before the dispatcher, because the dispatcher wraps it
            // together with the repository's queue.
            _storageSession = new PilotStorageSession(_virtualFileSystemFactory, _platformSpecifics, context, dialogService, _exceptionListener, _clientName, chunkSizeStrategy, ecmStorageController, _projectItemStateChangedNotifier, repository);
            _session = new PilotStorageSessionDispatcher(_storageSession, prioritizedQueue);
        }

        /// <summary>
        /// Unmapping all files from the system
        /// </summary>
        public void Unmount()
        {
            // Safe to call when never mounted or already unmounted, because of the
            // null-conditional call. Setting null is what makes later calls fail in CheckMount.
            _session?.Dispose();
            _session = null;
        }

        /// <summary>
        /// Guard used by nearly every forwarding member. It throws InvalidOperationException while
        /// _session is null, that is before the first Mount or after Unmount or Dispose.
        /// </summary>
        private void CheckMount()
        {
            if (_session == null)
            {
                throw new InvalidOperationException("PilotStorage is not mounted");
            }
        }

        public bool IsMounted => _session != null;

        public string MountPoint
        {
            get
            {
                CheckMount();
                return _session.MountPoint;
            }
        }

        public string ClientName => _clientName;

        /// <summary>
        /// Mounts a single object by id into an existing session. It requires the session-wide
        /// Mount(IContextWrapper, ...) to have run first.
        /// </summary>
        void IMounter.Mount(Guid objId, MountTarget mountTarget, List<Guid> pathToShow, DateTime version)
        {
            CheckMount();
            _session.Mount(objId, mountTarget, pathToShow, version);
        }

        Task IMounter.MountAsync(Guid objId, MountTarget mountTarget, List<Guid> pathToShow, DateTime version)
        {
            CheckMount();
            return _session.MountAsync(objId, mountTarget, pathToShow, version);
        }

        /// <summary>
        /// Removes only the named files from the mounted view; the session itself stays mounted.
        /// </summary>
        void IPilotStorage.Unmount(IEnumerable<string> fileNames)
        {
            CheckMount();
            _session.Unmount(fileNames);
        }

        /// <summary>
        /// CheckMount guarantees a dispatcher exists, and a dispatcher only exists after Mount set
        /// _storageSession. So the null-conditional here does not normally yield null.
        /// </summary>
        public IVDriveProjectionsRepository GetVDriveProjectionsRepository()
        {
            CheckMount();
            return _storageSession?.GetVDriveProjectionsRepository();
        }

        /// <summary>
        /// Has no CheckMount. It returns null only before the first Mount. After Unmount it still
        /// returns the dispatcher of the last session, because _storageSession is kept.
        /// </summary>
        public IContextThreadDispatcher GetDispatcher()
        {
            return _storageSession?.GetDispatcher();
        }

        void IPilotStorage.UnmountChildren(Guid parentId, IValidationCompleteToken deleteObjectValidationToken)
        {
            CheckMount();
            _session.UnmountChildren(parentId, deleteObjectValidationToken);
        }

        AccessLevel IPilotStorage.GetObjectAccess(string absolutePath)
        {
            CheckMount();
            return _session.GetObjectAccess(absolutePath);
        }

        AccessLevel IPilotStorage.GetObjectAccess(IObject objectForCalc)
        {
            CheckMount();
            return _session.GetObjectAccess(objectForCalc);
        }

        void IPilotStorage.CommitEditedFiles(IEnumerable<string> filenames)
        {
            CheckMount();
            _session.CommitEditedFiles(filenames);
        }

        void IPilotStorage.RevertEditedFiles(IEnumerable<string> filenames)
        {
            CheckMount();
            _session.RevertEditedFiles(filenames);
        }

        void IPilotStorage.DownloadFiles(IEnumerable<string> filenames)
        {
            CheckMount();
            _session.DownloadFiles(filenames);
        }

        void IPilotStorage.DiscardFiles(IEnumerable<string> filenames)
        {
            CheckMount();
            _session.DiscardFiles(filenames);
        }

        void IPilotStorage.GetLatestVersion(IEnumerable<string> filenames)
        {
            CheckMount();
            _session.GetLatestVersion(filenames);
        }

        void IPilotStorage.ShowSharingSettingsDialog(IEnumerable<string> filenames)
        {
            CheckMount();
            _session.ShowSharingSettingsDialog(filenames);
        }

        /// <summary>
        /// Public object-based overload, alongside the explicit path-based one above; both forward
        /// the same way.
        /// </summary>
        public void ShowSharingSettingsDialog(IEnumerable<IObject> objects)
        {
            CheckMount();
            _session.ShowSharingSettingsDialog(objects);
        }

        void IPilotStorage.ShowHistoryDialog(IEnumerable<string> filenames)
        {
            CheckMount();
            _session.ShowHistoryDialog(filenames);
        }

        /// <summary>
        /// Subscribe, Unsubscribe, Lock, Unlock, Freeze, Unfreeze, ShowPropertiesDialog,
        /// ShowChatDialog and CopyLinkToClipboard each come in a path-based and an IObject-based
        /// overload. Both overloads forward unchanged to the dispatcher.
        /// </summary>
        public void Subscribe(IEnumerable<string> fileNames)
        {
            CheckMount();
            _session.Subscribe(fileNames);
        }

        public void Subscribe(IEnumerable<IObject> objects)
        {
            CheckMount();
            _session.Subscribe(objects);
        }

        public void Unsubscribe(IEnumerable<string> fileNames)
        {
            CheckMount();
            _session.Unsubscribe(fileNames);
        }

        public void Unsubscribe(IEnumerable<IObject> objects)
        {
            CheckMount();
            _session.Unsubscribe(objects);
        }

        public void LockFiles(IEnumerable<string> filenames)
        {
            CheckMount();
            _session.LockFiles(filenames);
        }

        public void LockFiles(IEnumerable<IObject> objects)
        {
            CheckMount();
            _session.LockFiles(objects);
        }

        public void UnlockFiles(IEnumerable<string> filenames)
        {
            CheckMount();
            _session.UnlockFiles(filenames);
        }

        public void UnlockFiles(IEnumerable<IObject> objects)
        {
            CheckMount();
            _session.UnlockFiles(objects);
        }

        public void AttachToSimpleTask(INType type, IEnumerable<string> paths)
        {
            CheckMount();
            _session.AttachToSimpleTask(type, paths);
        }

        public void AttachToTask(DataClasses.TaskKind kind, IEnumerable<string> paths)
        {
            CheckMount();
            _session.AttachToTask(kind, paths);
        }

        public void AttachToWorkflow(INType type, IEnumerable<string> paths)
        {
            CheckMount();
            _session.AttachToWorkflow(type, paths);
        }

        public void SelectTemplateAndAttach(TemplateFolder folder, IEnumerable<string> filenames)
        {
            CheckMount();
            _session.SelectTemplateAndAttach(folder, filenames);
        }

        public void AttachToTaskFromTemplate(Template template, IEnumerable<string> paths)
        {
            CheckMount();
            _session.AttachToTaskFromTemplate(template, paths);
        }

        public SubscriptionState GetSubscriptionState(IObject objectForCheck)
        {
            CheckMount();
            return _session.GetSubscriptionState(objectForCheck);
        }

        public void CopyLinkToClipboard(IEnumerable<string> filenames)
        {
            CheckMount();
            _session.CopyLinkToClipboard(filenames);
        }

        public void CopyLinkToClipboard(IEnumerable<IObject> objects)
        {
            CheckMount();
            _session.CopyLinkToClipboard(objects);
        }

        /// <summary>
        /// Works whether mounted or not, because it only touches the shared notifier. A listener
        /// added here keeps receiving notifications from every later session.
        /// </summary>
        public void AddItemStateListener(IProjectItemStateListener listener)
        {
            _projectItemStateChangedNotifier.Subscribe(listener);
        }

        public void Unfreeze(IEnumerable<IObject> objects)
        {
            CheckMount();
            _session.Unfreeze(objects);
        }

        public void Publish(IEnumerable<string> filenames)
        {
            CheckMount();
            _session.Publish(filenames);
        }

        public void PublishWithReason(IEnumerable<string> filenames, string reason)
        {
            CheckMount();
            _session.PublishWithReason(filenames, reason);
        }

        public void AppendPublish(IEnumerable<string> filenames)
        {
            CheckMount();
            _session.AppendPublish(filenames);
        }

        public void UpdateFilesAttributes(IEnumerable<string> filenames)
        {
            CheckMount();
            _session.UpdateFilesAttributes(filenames);
        }

        public void ShowPropertiesDialog(IEnumerable<string> filenames)
        {
            CheckMount();
            _session.ShowPropertiesDialog(filenames);
        }

        public void ShowPropertiesDialog(IEnumerable<IObject> objects)
        {
            CheckMount();
            _session.ShowPropertiesDialog(objects);
        }

        public void ShowChatDialog(IEnumerable<string> filenames)
        {
            CheckMount();
            _session.ShowChatDialog(filenames);
        }

        public void ShowChatDialog(IEnumerable<IObject> objects)
        {
            CheckMount();
            _session.ShowChatDialog(objects);
        }

        public ProjectItem GetProjectItem(string path)
        {
            CheckMount();
            return _session.GetProjectItem(path);
        }

        /// <summary>
        /// Relative-path and id-path overloads both forward to the session. Any resolution of the
        /// path happens there.
        /// </summary>
        public PathInfo GetPathInfo(string relativePath)
        {
            CheckMount();
            return _session.GetPathInfo(relativePath);
        }

        public PathInfo GetPathInfo(List<Guid> path)
        {
            CheckMount();
            return _session.GetPathInfo(path);
        }

        public void NotifyFilesCleared(IEnumerable<Guid> fileIds)
        {
            CheckMount();
            _session.NotifyFilesCleared(fileIds);
        }

        public string GetStoragePath()
        {
            CheckMount();
            return _session.GetStoragePath();
        }

        public string GetStoragePath(Guid objId)
        {
            CheckMount();
            return _session.GetStoragePath(objId);
        }

        /// <summary>
        /// The factory is passed through untouched. The session decides when it is called and with
        /// what arguments.
        /// </summary>
        public T GetStorageItem<T>(string absolutePath, Func<IObject, ProjectFileState, string, T> factory)
        {
            CheckMount();
            return _session.GetStorageItem(absolutePath, factory);
        }

        /// <summary>
        /// Never throws when unmounted. A fresh NullOpenedFilesMonitor is created on each read in
        /// that state, so callers should not rely on instance identity.
        /// </summary>
        public IOpenedFilesMonitor OpenedFilesMonitor => _session == null ? new NullOpenedFilesMonitor() : _session.OpenedFilesMonitor;

        /// <summary>
        /// Unmounts first, then disposes the listeners. Because Unmount is null-safe and the list
        /// is cleared, a second Dispose does no further work. The listeners are disposed but not
        /// unsubscribed from the notifier.
        /// </summary>
        public void Dispose()
        {
            Unmount();
            _projectItemStateListeners.ForEach(x => x.Dispose());
            _projectItemStateListeners.Clear();
        }

        /// <summary>
        /// The state-change callbacks from here down require a mounted session. A notification
        /// delivered while unmounted, for example through the Linux notifier, raises
        /// InvalidOperationException from CheckMount.
        /// </summary>
        public void FileAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            CheckMount();
            _session.FileAdded(id, path, state, trigger, shown);
        }

        public void FileRemoved(Guid id, string path, NotificationTrigger trigger, bool shown)
        {
            CheckMount();
            _session.FileRemoved(id, path, trigger, shown);
        }

        public void FileEdited(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            CheckMount();
            _session.FileEdited(id, path, state, trigger, shown);
        }

        public void DirectoryAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            CheckMount();
            _session.DirectoryAdded(id, path, state, trigger, shown);
        }

        public void DirectoryRemoved(Guid id, string path, NotificationTrigger trigger, bool shown)
        {
            CheckMount();
            _session.DirectoryRemoved(id, path, trigger, shown);
        }

        /// <summary>
        /// Carries the new state of an existing file. FileEdited and FileAdded take the same
        /// arguments but are forwarded to different session methods.
        /// </summary>
        public void FileStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger, bool shown)
        {
            CheckMount();
            _session.FileStateChanged(id, path, newState, trigger, shown);
        }

        public void DirectoryStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger, bool shown)
        {
            CheckMount();
            _session.DirectoryStateChanged(id, path, newState, trigger, shown);
        }

        /// <summary>
        /// Freeze and the path-based Unfreeze below pair with the IObject overloads above. All of
        /// them require a mount.
        /// </summary>
        public void Freeze(IEnumerable<string> filenames)
        {
            CheckMount();
            _session.Freeze(filenames);
        }

        public void Freeze(IEnumerable<IObject> objects)
        {
            CheckMount();
            _session.Freeze(objects);
        }

        public void Unfreeze(IEnumerable<string> filenames)
        {
            CheckMount();
            _session.Unfreeze(filenames);
        }
    }
}
