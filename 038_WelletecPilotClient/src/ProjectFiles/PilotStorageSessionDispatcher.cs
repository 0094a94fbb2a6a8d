/*
 * Wraps PilotStorageSession so that every operation runs on its PrioritizedQueue instead of on the
 * calling thread. Commands such as mounting, committing or showing dialogs are posted with
 * BeginInvoke and return at once. Queries that produce a value use Invoke and copy the result out
 * through a captured local. The three per-file state queries take HighFrequentHandlers priority,
 * and every other queued call takes FsWorkerRequest. The session and this class share the one
 * queue built in the constructor.
 */
using Welletec.Pilot.Client.Dialogs.TaskDialog.ProcesingTask;
using Welletec.Pilot.Client.Tools;
using Welletec.Pilot.Core;
using Welletec.Pilot.Common;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Client.ProjectFiles
{
    class PilotStorageSessionDispatcher : IPilotStorage, IPilotStorageInfo, IDisposable
    {
        readonly PilotStorageSession _session;
        readonly PrioritizedQueue _queue;

        public PilotStorageSessionDispatcher(IContextWrapper context, IDialogService dialogService, IShellHelper shellHelper, ITrayController trayController, IExceptionListener exceptionListener, string clientName)
        {
            // The queue has to exist before the session, because the session takes it in its
            // constructor and posts to the same queue this class uses.
            _queue = new PrioritizedQueue(exceptionListener);
            _session = new PilotStorageSession(context, dialogService, shellHelper, trayController, exceptionListener, _queue, clientName);
        }

        /// <summary>
        /// These four properties read the session directly on the caller's thread, without going
        /// through the queue.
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

        public void MountObject(NObject obj)
        {
            // BeginInvoke returns void, so the caller gets neither a result nor the action's
            // exception back; the mount itself runs later on the queue.
            _queue.BeginInvoke(() => _session.MountObject(obj), SessionThreadPriority.FsWorkerRequest);
        }

        public void MountObjectAndShowChild(NObject obj, List<Guid> pathToShow)
        {
            _queue.BeginInvoke(() => _session.MountObjectAndShowChild(obj, pathToShow), SessionThreadPriority.FsWorkerRequest);
        }

        /// <summary>
        /// The sequence is captured, not copied: a lazy or later-changed fileNames is enumerated
        /// when the queued action runs, not at this call. The same holds for every enumerable
        /// passed to the BeginInvoke methods below.
        /// </summary>
        public void UnmountProjectFiles(IEnumerable<string> fileNames)
        {
            _queue.BeginInvoke(() => _session.UnmountProjectFiles(fileNames), SessionThreadPriority.FsWorkerRequest);
        }

        public void UnmountObject(NObject objToUnmount, IValidationCompleteToken deleteObjectValidationToken)
        {
            _queue.BeginInvoke(() => _session.UnmountObject(objToUnmount, deleteObjectValidationToken), SessionThreadPriority.FsWorkerRequest);
        }

        public Guid GetObjectId(string absolutePath)
        {
            var ret = Guid.Empty;
            // ret starts as Guid.Empty and is overwritten inside the lambda. The method relies on
            // Invoke having run the lambda before it returns; otherwise Guid.Empty would come
            // back.
            _queue.Invoke(() => ret = _session.GetObjectId(absolutePath), SessionThreadPriority.FsWorkerRequest);
            return ret;
        }

        public AccessLevel GetObjectAccess(string absolutePath)
        {
            var ret = default(AccessLevel);
            _queue.Invoke(() => ret = _session.GetObjectAccess(absolutePath), SessionThreadPriority.FsWorkerRequest);

            return ret;
        }

        public void CommitEditedFiles(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.CommitEditedFiles(filenames), SessionThreadPriority.FsWorkerRequest);
        }

        public void RevertEditedFiles(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.RevertEditedFiles(filenames), SessionThreadPriority.FsWorkerRequest);
        }

        public void DownloadFiles(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.DownloadFiles(filenames), SessionThreadPriority.FsWorkerRequest);
        }

        public void DiscardFiles(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.DiscardFiles(filenames), SessionThreadPriority.FsWorkerRequest);
        }

        public void GetLatestVersion(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.GetLatestVersion(filenames), SessionThreadPriority.FsWorkerRequest);
        }

        public void ShowSharingSettingsDialog(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.ShowSharingSettingsDialog(filenames), SessionThreadPriority.FsWorkerRequest);
        }

        public void ShowHistoryDialog(IEnumerable<string> filenames)
        {
            _queue.BeginInvoke(() => _session.ShowHistoryDialog(filenames), SessionThreadPriority.FsWorkerRequest);
        }

        public ProjectFileState GetState(string filePath)
        {
            var ret = default(ProjectFileState);
            // GetState, HasHistory and HasSubscribers use HighFrequentHandlers instead of
            // FsWorkerRequest; they are the only calls here that do.
            _queue.Invoke(() => ret = _session.GetState(filePath), SessionThreadPriority.HighFrequentHandlers);

            return ret;
        }

        public bool HasHistory(string filePath)
        {
            var ret = false;
            _queue.Invoke(() => ret = _session.HasHistory(filePath), SessionThreadPriority.HighFrequentHandlers);
            return ret;
        }

        public bool HasSubscribers(string[] fileNames)
        {
            var ret = false;
            _queue.Invoke(() => ret = _session.HasSubscribers(fileNames), SessionThreadPriority.HighFrequentHandlers);
            return ret;
        }

        public void Subscribe(IEnumerable<string> fileNames)
        {
            _queue.BeginInvoke(() => _session.Subscribe(fileNames), SessionThreadPriority.FsWorkerRequest);
        }

        public void Unsubscribe(IEnumerable<string> fileNames)
        {
            _queue.BeginInvoke(() => _session.Unsubscribe(fileNames), SessionThreadPriority.FsWorkerRequest);
        }

        public void Dispose()
        {
            // The session is disposed first, while the queue it was given still exists; the queue,
            // created by this class, goes last.
            _session.Dispose();
            _queue.Dispose();
        }
    }
}
