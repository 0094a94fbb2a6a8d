using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Welletec.Pilot.ClientCore;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.VirtualFileSystem;
using IProgressListener = Welletec.Pilot.ClientCore.IProgressListener;

namespace Welletec.Pilot.Client.LocalCacheCleaner
{
    /// <summary>
    /// Cleans cached file contents: of the given files, those whose size on disk meets the
    /// condition are deleted from the file storage (or only have their data cleared), the drive is
    /// told which files went, and subscribers follow the progress. One clean runs at a time; the
    /// queue deriving from it decides when.
    /// </summary>
    public class LocalCacheCleaner
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LocalCacheCleaner));

        private readonly List<IProgressListener> _listeners = new List<IProgressListener>();
        private volatile bool _stopRequested;
        private volatile CleanState _state = CleanState.None;
        private volatile int _currentProcessingFilesTotal;

        public CleanState State => _state;

        /// <summary>
        /// The number of files of the clean that runs; 0 when none runs.
        /// </summary>
        public int CurrentProcessingFilesTotal => _currentProcessingFilesTotal;

        public void Subscribe(IProgressListener progressListener)
        {
            lock (_listeners)
                _listeners.Add(progressListener);
        }

        protected void ClearSubscriptions()
        {
            lock (_listeners)
                _listeners.Clear();
        }

        /// <summary>
        /// Ends the running clean after the file it is working on; the files cleaned so far stay
        /// cleaned and are reported.
        /// </summary>
        protected void StopCurrent()
        {
            _stopRequested = true;
        }

        protected void Clean(IFileStorage fileStorage, IPilotStorage pilotStorage, List<Guid> files, FileSizeCondition condition, bool deleteFile)
        {
            _stopRequested = false;
            _currentProcessingFilesTotal = files.Count;
            _state = deleteFile ? CleanState.Deleting : CleanState.Cleaning;

            var cleared = new List<Guid>();
            var processed = 0;
            try
            {
                NotifyProgress(processed, files.Count);
                foreach (var fileId in files)
                {
                    if (_stopRequested)
                        break;

                    if (fileStorage.Exists(fileId) && condition(fileStorage.GetFileSizeOnDisk(fileId)))
                    {
                        if (deleteFile)
                        {
                            if (fileStorage.DeleteFile(fileId))
                                cleared.Add(fileId);
                        }
                        else
                        {
                            fileStorage.ClearData(fileId);
                            cleared.Add(fileId);
                        }
                    }

                    processed++;
                    NotifyProgress(processed, files.Count);
                }
            }
            finally
            {
                _state = CleanState.None;
                _currentProcessingFilesTotal = 0;
                Logger.Info($"Local cache clean: {cleared.Count} of {files.Count} files {(deleteFile ? "deleted" : "cleared")}");
                pilotStorage.NotifyFilesCleared(cleared);
                if (_stopRequested)
                    NotifyCanceled();
            }
        }

        private void NotifyProgress(int count, int total)
        {
            foreach (var listener in GetListeners())
                listener.IncrementProgress(count, total);
        }

        private void NotifyCanceled()
        {
            foreach (var listener in GetListeners())
                listener.Cancel();
        }

        private List<IProgressListener> GetListeners()
        {
            lock (_listeners)
                return _listeners.ToList();
        }
    }
}
