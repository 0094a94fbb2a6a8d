/*
 * Wraps a pilot storage session so that nearly every call to it runs on a prioritized queue thread
 * instead of the caller's. Methods without a result mostly use BeginInvoke and return before the
 * session acts, and any exception goes to the queue's listener. Methods with a result use Invoke,
 * which blocks until the action has run and passes the value back through a captured local. Path
 * and storage lookups are queued at Priorities.Immediately and most other calls at
 * Priorities.Interactive, while the four properties read the session directly on the calling
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.ProjectionsRepository;
using Welletec.Pilot.VirtualFileSystem.GroupOperations;
using Welletec.Pilot.VirtualFileSystem.ProjectItems;

namespace Welletec.Pilot.VirtualFileSystem
{
    class PilotStorageSessionDispatcher : IPilotStorage
    {
        /// <summary>
        /// The wrapped session, which Dispose tears down before the queue.
        /// </summary>
        private readonly IPilotStorage _session;
        /// <summary>
        /// Queue whose thread runs the forwarded session calls; this class disposes it.
        /// </summary>
        private readonly IPrioritizedQueue _queue;
        public PilotStorageSessionDispatcher(IPilotStorage session, IPrioritizedQueue queue)
        {
            _queue = queue;
            _session = session;
        }

        public string ClientName => _session.ClientName;
        public bool IsMounted => _session.IsMounted;
        /// <summary>
        /// Unlike the other properties, this one tolerates a null session and then yields null.
        /// None of the four go through the queue.
        /// </summary>
        public string MountPoint => _session?.MountPoint;
        public IOpenedFilesMonitor OpenedFilesMonitor => _session.OpenedFilesMonitor;
        /// <summary>
        /// Returns as soon as the mount is queued. Failures reach the queue's exception listener,
        /// not the caller.
        /// </summary>
        public void Mount(Guid objId, MountTarget mountTarget, List<Guid> pathToShow, DateTime version)
        {
            _queue.BeginInvoke(() => _session.Mount(objId, mountTarget, pathToShow, version), (int)Priorities.Interactive);
        }

        public Task MountAsync(Guid objId, MountTarget mountTarget, List<Guid> pathToShow, DateTime version)
        {
            // RunContinuationsAsynchronously keeps code that awaits the returned task from running
            // on the queue thread inside SetResult.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The async lambda becomes an async void Action, so the queue item ends at the first
            // await, not when mounting completes. If MountAsync throws, the exception is passed
            // to the returned task.
            _queue.BeginInvoke(async () =>
            {
                try
                {
                    await _session.MountAsync(objId, mountTarget, pathToShow, version);
                    tcs.SetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }, (int)Priorities.Interactive);
            return tcs.Task;
        }

        /// <summary>
        /// The sequence is passed on without a copy and reaches the session on the queue thread
        /// only after this method returns, so it must stay unchanged until then.
        /// </summary>
        public void Unmount(IEnumerable<string> fileNames)
        {
            _queue.BeginInvoke(() => _session.Unmount(fileNames), (int)Priorities.Interactive);
        }

        public void UnmountChildren(Guid parentId, IValidationCompleteToken deleteObjectValidationToken)
        {
            _queue.BeginInvoke(() => _session.UnmountChildren(parentId, deleteObjectValidationToken), (int)Priorities.Interactive);
        }

        public AccessLevel GetObjectAccess(string absolutePath)
        {
            // Invoke blocks until the lookup has run, or runs it inline when called from the queue
            // thread. If the action never runs, this default is returned.
            AccessLevel result = default(AccessLevel);
            _queue.Invoke(() => result = _session.GetObjectAccess(absolutePath), (int)Priorities.Interactive);
            return result;
        }

        public AccessLevel GetObjectAccess(IObject objectForCalc)
        {
            // Same blocking pattern, for an object instead of a path.
            AccessLevel result = default(AccessLevel);
            _queue.Invoke(() => result = _session.GetObjectAccess(objectForCalc), (int)Priorities.Interactive);
            return result;
        }
        
        public IVDriveProjectionsRepository GetVDriveProjectionsRepository()
        {
            // Fetched on the queue thread and handed back to the caller's thread once Invoke
            // returns.
            IVDriveProjectionsRepository result = null;
            _queue.Invoke(() => result = _session.GetVDriveProjectionsRepository(), (int)Priorities.Interactive);
            return result;
        }

        public IContextThreadDispatcher GetDispatcher()
        {
            // Returns the session's own dispatcher, obtained on the queue thread.
            IContextThreadDispatcher result = null;
            _queue.Invoke(() => result = _session.GetDispatcher(), (int)Priorities.Interactive);
            return result;
        }

        /// <summary>
        /// Fire-and-forget like most void forwarders here: the session gets the commit later, on
        /// the queue thread.
        /// </summary>
        public void CommitEditedFiles(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.CommitEditedFiles(filenames), (int)Priorities.Interactive);
        }

        /// <summary>
        /// Revert, download, discard and latest-version requests follow the same pattern with their
        /// own session methods.
        /// </summary>
        public void RevertEditedFiles(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.RevertEditedFiles(filenames), (int)Priorities.Interactive);
        }

        /// <summary>
        /// With BeginInvoke the caller cannot learn whether the session call succeeded; an
        /// exception goes only to the listener.
        /// </summary>
        public void DownloadFiles(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.DownloadFiles(filenames), (int)Priorities.Interactive);
        }

        public void DiscardFiles(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.DiscardFiles(filenames), (int)Priorities.Interactive);
        }

        public void GetLatestVersion(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.GetLatestVersion(filenames), (int)Priorities.Interactive);
        }

        /// <summary>
        /// Dialog requests are queued as well, so the session receives them on the queue thread,
        /// not the caller's.
        /// </summary>
        public void ShowSharingSettingsDialog(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.ShowSharingSettingsDialog(filenames), (int)Priorities.Interactive);
        }

        public void ShowSharingSettingsDialog(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.ShowSharingSettingsDialog(objects), (int)Priorities.Interactive);
        }

        public void ShowHistoryDialog(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.ShowHistoryDialog(filenames), (int)Priorities.Interactive);
        }

        /// <summary>
        /// Each string and IObject overload pair forwards to the matching session overload at the
        /// same priority.
        /// </summary>
        public void Subscribe(IEnumerable<string> fileNames)
        {
            _queue.BeginInvoke(() => _session.Subscribe(fileNames), (int)Priorities.Interactive);
        }

        public void Subscribe(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.Subscribe(objects), (int)Priorities.Interactive);
        }

        public void Unsubscribe(IEnumerable<string> fileNames)
        {
            _queue.BeginInvoke(() => _session.Unsubscribe(fileNames), (int)Priorities.Interactive);
        }

        public void Unsubscribe(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.Unsubscribe(objects), (int)Priorities.Interactive);
        }

        /// <summary>
        /// Lock and unlock requests, by name or by object, return before the session acts on them.
        /// </summary>
        public void LockFiles(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.LockFiles(filenames), (int)Priorities.Interactive);
        }

        public void LockFiles(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.LockFiles(objects), (int)Priorities.Interactive);
        }


        public void UnlockFiles(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.UnlockFiles(filenames), (int)Priorities.Interactive);
        }

        public void UnlockFiles(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.UnlockFiles(objects), (int)Priorities.Interactive);
        }

        /// <summary>
        /// The attach forwarders pass the type, kind, folder or template together with the paths,
        /// and none of them waits for the result.
        /// </summary>
        public void AttachToSimpleTask(INType type, IEnumerable<string> paths)
        {
            _queue.BeginInvoke(() => _session.AttachToSimpleTask(type, paths), (int)Priorities.Interactive);
        }

        public void AttachToTask(DataClasses.TaskKind kind, IEnumerable<string> paths)
        {
            _queue.BeginInvoke(() => _session.AttachToTask(kind, paths), (int)Priorities.Interactive);
        }

        public void SelectTemplateAndAttach(TemplateFolder folder, IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.SelectTemplateAndAttach(folder, filenames), (int)Priorities.Interactive);
        }

        public void AttachToTaskFromTemplate(Template template, IEnumerable<string> paths)
        {
            _queue.BeginInvoke(() => _session.AttachToTaskFromTemplate(template, paths), (int)Priorities.Interactive);
        }

        /// <summary>
        /// Blocks the caller until the session reports the state; the default is returned if the
        /// action never runs.
        /// </summary>
        public SubscriptionState GetSubscriptionState(IObject objectForCheck)
        {
            var result = default(SubscriptionState);
            _queue.Invoke(() => result =_session.GetSubscriptionState(objectForCheck), (int)Priorities.Interactive);
            return result;
        }

        public void AttachToWorkflow(INType type, IEnumerable<string> paths)
        {
            _queue.BeginInvoke(() => _session.AttachToWorkflow(type, paths), (int)Priorities.Interactive);
        }

        /// <summary>
        /// Registration happens later on the queue thread, not before this method returns.
        /// </summary>
        public void AddItemStateListener(IProjectItemStateListener listener)
        {
            _queue.BeginInvoke(() => _session.AddItemStateListener(listener), (int)Priorities.Interactive);
        }

        /// <summary>
        /// The publishing forwarders differ only in the reason string and in which session method
        /// they call.
        /// </summary>
        public void Publish(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.Publish(filenames), (int)Priorities.Interactive);
        }

        public void PublishWithReason(IEnumerable<string> filenames, string reason)
        {
            _queue.BeginInvoke(() => _session.PublishWithReason(filenames, reason), (int)Priorities.Interactive);
        }

        public void AppendPublish(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.AppendPublish(filenames), (int)Priorities.Interactive);
        }

        /// <summary>
        /// Attribute updates and the properties and chat dialogs are likewise queued without
        /// waiting.
        /// </summary>
        public void UpdateFilesAttributes(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.UpdateFilesAttributes(filenames), (int)Priorities.Interactive);
        }

        public void ShowPropertiesDialog(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.ShowPropertiesDialog(filenames), (int)Priorities.Interactive);
        }

        public void ShowPropertiesDialog(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.ShowPropertiesDialog(objects), (int)Priorities.Interactive);
        }

        public void ShowChatDialog(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.ShowChatDialog(filenames), (int)Priorities.Interactive);
        }

        public void ShowChatDialog(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.ShowChatDialog(objects), (int)Priorities.Interactive);
        }

        /// <summary>
        /// Queued at Priorities.Immediately rather than Interactive, like the path and storage
        /// lookups below, and waits for the result.
        /// </summary>
        public ProjectItem GetProjectItem(string path)
        {
            ProjectItem result = null;
            _queue.Invoke(() => result = _session.GetProjectItem(path), (int)Priorities.Immediately);
            return result;
        }

        public PathInfo GetPathInfo(string relativePath)
        {
            PathInfo result = null;
            // The null-conditional makes a missing session give null rather than an exception
            // reported to the listener.
            _queue.Invoke(() => result = _session?.GetPathInfo(relativePath), (int) Priorities.Immediately);
            return result;
        }

        public PathInfo GetPathInfo(List<Guid> path)
        {
            PathInfo result = null;
            _queue.Invoke(() => result = _session?.GetPathInfo(path), (int) Priorities.Immediately);
            return result;
        }

        /// <summary>
        /// Unlike the other notifications, this one waits until the session has handled the list,
        /// so the caller stays blocked meanwhile. From the queue thread it runs inline.
        /// </summary>
        public void NotifyFilesCleared(IEnumerable<Guid> fileIds)
        {
            _queue.Invoke(() => _session?.NotifyFilesCleared(fileIds), (int)Priorities.Interactive);
        }

        public string GetStoragePath()
        {
            // string.Empty is returned only if the action never runs; a null session gives null
            // through the null-conditional.
            var result = string.Empty;
            _queue.Invoke(() => result = _session?.GetStoragePath(), (int) Priorities.Immediately);
            return result;
        }

        public string GetStoragePath(Guid objId)
        {
            var result = string.Empty;
            _queue.Invoke(() => result = _session?.GetStoragePath(objId), (int) Priorities.Immediately);
            return result;
        }

        /// <summary>
        /// The factory reaches the session on the queue thread, and the value produced there comes
        /// back through the captured local.
        /// </summary>
        public T GetStorageItem<T>(string absolutePath, Func<IObject, ProjectFileState, string, T> factory)
        {
            var result = default(T);
            _queue.Invoke(() => result = _session.GetStorageItem(absolutePath, factory), (int)Priorities.Immediately);
            return result;
        }

        /// <summary>
        /// Waits until the actions already queued for the session have run, then disposes the
        /// session while the queue still runs the work its teardown queues (the delete queue's
        /// last clean), and the queue last.
        /// </summary>
        public void Dispose()
        {
            _queue.Invoke(() => { }, VirtualDriveQueuePriority.MIN_PRIORITY);
            _session.Dispose();
            _queue.Dispose();
        }

        /// <summary>
        /// Change notifications don't wait: the session sees them on the queue thread some time
        /// after the caller has returned.
        /// </summary>
        public void FileAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            _queue.BeginInvoke(() => _session.FileAdded(id, path, state, trigger, shown), (int)Priorities.Interactive);
        }

        public void FileRemoved(Guid id, string path, NotificationTrigger trigger, bool shown)
        {
            _queue.BeginInvoke(() => _session.FileRemoved(id, path, trigger, shown), (int)Priorities.Interactive);
        }

        public void FileEdited(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            _queue.BeginInvoke(() => _session.FileEdited(id, path, state, trigger, shown), (int)Priorities.Interactive);
        }

        public void DirectoryAdded(Guid id, string path, ProjectFileState state, NotificationTrigger trigger, bool shown)
        {
            _queue.BeginInvoke(() => _session.DirectoryAdded(id, path, state, trigger, shown), (int)Priorities.Interactive);
        }

        public void DirectoryRemoved(Guid id, string path, NotificationTrigger trigger, bool shown)
        {
            _queue.BeginInvoke(() => _session.DirectoryRemoved(id, path, trigger, shown), (int)Priorities.Interactive);
        }

        public void FileStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger, bool shown)
        {
            _queue.BeginInvoke(() => _session.FileStateChanged(id, path, newState, trigger, shown), (int)Priorities.Interactive);
        }

        public void DirectoryStateChanged(Guid id, string path, ProjectFileState newState, NotificationTrigger trigger, bool shown)
        {
            _queue.BeginInvoke(() => _session.DirectoryStateChanged(id, path, newState, trigger, shown), (int)Priorities.Interactive);
        }

        public void DoEvents()
        {
            // The empty action at int.MaxValue only makes the caller wait until the queue thread
            // takes and runs it. On the queue thread itself it returns at once, because Invoke
            // runs inline there.
            _queue.Invoke(() => { }, int.MaxValue);
        }

        /// <summary>
        /// Clipboard copying is queued too, so the session handles it on the queue thread rather
        /// than the caller's.
        /// </summary>
        public void CopyLinkToClipboard(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.CopyLinkToClipboard(filenames), (int)Priorities.Interactive);
        }

        public void CopyLinkToClipboard(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.CopyLinkToClipboard(objects), (int)Priorities.Interactive);
        }

        /// <summary>
        /// Freeze and Unfreeze, each in string and IObject forms, follow the same fire-and-forget
        /// pattern.
        /// </summary>
        public void Freeze(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.Freeze(filenames), (int)Priorities.Interactive);
        }

        public void Freeze(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.Freeze(objects), (int)Priorities.Interactive);
        }

        public void Unfreeze(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.Unfreeze(filenames), (int)Priorities.Interactive);
        }

        public void Unfreeze(IEnumerable<IObject> objects)
        {
            _queue.BeginInvoke(() => _session.Unfreeze(objects), (int)Priorities.Interactive);
        }
    }
}
