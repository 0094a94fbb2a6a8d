/*
 * Locks project files whose extension is in the auto-lock setting, and unlocks them once they have
 * stayed closed long enough. LockFile locks at once and records the path. UnlockFile only queues
 * the file. A dedicated worker thread takes it from a blocking queue and runs the check on the
 * prioritized virtual-drive queue. That check re-queues a recorded file with no handle until it
 * has been closed for MaxClosedPeriod. A lock on the shared path set keeps locking and unlocking
 * apart. Dispose queues a null entry that ends the worker and then waits for it.
 */
namespace Welletec.Pilot.Client.PilotStorage.Queues
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;
    using Welletec.Pilot.Client.Dialogs.OptionsDialog.CommonSettings.SettingsFeatures;
    using Welletec.Pilot.Client.PilotStorage.VirtualFileSystem;
    using Welletec.Pilot.ClientCore;
    using Welletec.Pilot.ProjectionsRepository;
    using Welletec.Pilot.Common;
    using Welletec.Pilot.Core;

    internal class AutoLockFilesQueue : IAutoLockFilesQueue
    {
        /// <summary>
        /// A file must have been closed at least this long before it is unlocked.
        /// </summary>
        public static readonly TimeSpan MaxClosedPeriod = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Delay before a file that closed too recently is checked again.
        /// </summary>
        public static readonly TimeSpan IsReadyCheckTimeout = TimeSpan.FromMilliseconds(100);

        private readonly IProjectItemsController _controller;
        private readonly IPrioritizedQueue _prioritizedQueue;
        private readonly IExceptionListener _exceptionListener;
        private readonly ISettingsProvider _settingsProvider;
        private readonly Thread _worker;

        /// <summary>
        /// Files waiting for the unlock check. A null entry tells the worker to stop.
        /// </summary>
        private readonly BlockingCollection<ProjectFile> _queue = new BlockingCollection<ProjectFile>();
        /// <summary>
        /// Paths locked by this queue. LockFile and the unlock check both lock this set, so a path
        /// is never added and removed at the same time.
        /// </summary>
        private readonly HashSet<string> _fileNames = new HashSet<string>();
        /// <summary>
        /// Set by Dispose. Once it is true, Enqueue drops new files, including delayed rechecks
        /// that arrive from timer threads.
        /// </summary>
        private volatile bool _stopped;

        public AutoLockFilesQueue(IProjectItemsController controller, IPrioritizedQueue prioritizedQueue, IExceptionListener exceptionListener, ISettingsProvider settingsProvider)
        {
            if (controller == null)
            {
                throw new ArgumentNullException("controller");
            }

            if (prioritizedQueue == null)
            {
                throw new ArgumentNullException("prioritizedQueue");
            }

            if (exceptionListener == null)
            {
                throw new ArgumentNullException("exceptionListener");
            }

            if (settingsProvider == null)
            {
               throw new ArgumentNullException("settingsProvider"); 
            }
            
            _controller = controller;
            _prioritizedQueue = prioritizedQueue;
            _exceptionListener = exceptionListener;
            _settingsProvider = settingsProvider;
            // The worker is a foreground thread started here, and it runs until Dispose queues the
            // null entry.
            _worker = new Thread(Processing) { Name = GetType().Name };
            _worker.Start();
        }

        /// <summary>
        /// Only ProjectFile items with a configured extension are locked. Their path is recorded so
        /// a later unlock check will consider it.
        /// </summary>
        public void LockFile(ProjectItem item)
        {
            lock (_fileNames)
            {
                var projectFile = item as ProjectFile;
                if (ReferenceEquals(projectFile, null))
                {
                    return;
                }

                if (!CanLockFile(item.FullPath))
                {
                    return;
                }

                // Locking and recording the path both happen inside the set lock, so an unlock
                // check cannot run between them.
                _controller.LockFiles(item.FullPath);
                _fileNames.Add(item.FullPath);
            }
        }

        /// <summary>
        /// The actual unlock is deferred to the worker thread. This method only queues the file.
        /// </summary>
        public void UnlockFile(ProjectItem item)
        {
            if (!CanLockFile(item.FullPath)) return;
            var projectFile = item as ProjectFile;
            if (projectFile != null)
            {
                Enqueue(projectFile);
            }
        }

        /// <summary>
        /// The null entry is queued before _stopped is set, because Enqueue drops it afterwards.
        /// Join waits until the worker has handled the entries ahead of that null entry and
        /// returned.
        /// </summary>
        public void Dispose()
        {
            Enqueue(null);
            _stopped = true;
            _worker.Join();
        }

        private void Enqueue(ProjectFile projectFile)
        {
            if (_stopped)
            {
                return;
            }

            _queue.Add(projectFile);
        }

        private void Processing()
        {
            while (true)
            {
                // Blocks until an entry is available.
                var file = _queue.Take();
                if (file == null)
                {
                    return;
                }

                // Errors that reach this loop go to the exception listener, and the loop carries
                // on with the next file.
                try
                {
                    DoUnlock(file);
                }
                catch (Exception ex)
                {
                    _exceptionListener.HandleError(ex);
                }
            }
        }

        /// <summary>
        /// Runs the checks at priority 2 on the virtual-drive queue. A path that is no longer
        /// recorded is skipped, and so is a file with a non-zero handle. Neither is re-queued.
        /// </summary>
        private void DoUnlock(ProjectFile file)
        {
            OnVirtualDriveQueue(() =>
                {
                    lock (_fileNames)
                    {
                        if (!_fileNames.Contains(file.FullPath))
                        {
                            return;
                        }

                        if (file.Handle != 0)
                        {
                            return;
                        }

                        // Example: a file closed 2 seconds ago is re-queued about every 100 ms
                        // until its ClosePeriod reaches 5 seconds.
                        if (file.ClosePeriod < MaxClosedPeriod)
                        {
                            Action recheckAction = () => Enqueue(file);
                            ExecuteDelayed(recheckAction, IsReadyCheckTimeout);
                            return;
                        }

                        // The path is forgotten before unlocking, so duplicate queued entries for
                        // the same file stop at the first check. The server unlock is skipped when
                        // the item is already unlocked.
                        _fileNames.Remove(file.FullPath);

                        if (file.StorageItem.LockInfo.State != LockState.Unlocked)
                        {
                            _controller.UnlockFiles(file.FullPath);
                        }
                    }
                });
        }

        private void OnVirtualDriveQueue(Action action, int priority = 2)
        {
            _prioritizedQueue.Invoke(action, priority);
        }

        /// <summary>
        /// An empty setting means no file is auto-locked. Each configured entry is trimmed,
        /// prefixed with a dot and compared ignoring case. For example, an entry " DXF" matches a
        /// path ending in ".dxf".
        /// </summary>
        private bool CanLockFile(string filename)
        {
            var extension = _settingsProvider.GetSettingValue(DefaultSettingsFeatures.AutoBlockingFilesFeatureKey);
            if (string.IsNullOrEmpty(extension)) return false;
            var extensions = extension.Split(Convert.ToChar(DefaultSettingsFeatures.GuidSeparator));
            foreach (var ext in extensions)
            {
                var fileExtension = Path.GetExtension(filename);
                if (fileExtension == null) continue;
                var normalizeExtension = "." + ext.Trim();
                if (fileExtension.Equals(normalizeExtension, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// One-shot timer: the Timeout.Infinite period prevents repeats. The callback disposes its
        /// own timer and then runs the action on a thread-pool thread.
        /// </summary>
        private void ExecuteDelayed(Action action, TimeSpan delay)
        {
            Timer timer = null;
            timer = new Timer(state =>
            {
                timer.Dispose();
                action();
            }, null, (int)delay.TotalMilliseconds, Timeout.Infinite);
        }
    }
}
