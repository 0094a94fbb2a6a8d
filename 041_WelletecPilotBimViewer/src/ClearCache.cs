/*
 * Reports and deletes the BIM viewer's cache files in the viewer temp directory, matching them by
 * lowercased extension or by a full path that contains the indexes cache directory. GetInfo only
 * totals their count and size, while ExecuteClearCache deletes them, skipping paths that the
 * shared files-in-use container reports, until it finishes or until StopClearCache clears the
 * shared in-progress flag from another thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Welletec.Pilot.Bim.DataProvider;
using Welletec.Pilot.BimViewer.Properties;
using Welletec.Pilot.BimViewer.Viewer;
using Welletec.Pilot.SDK.ClearCache;
using log4net;

namespace Welletec.Pilot.BimViewer
{
    [Export(typeof(IClearCache))]
    public class ClearCache : IClearCache
    {
        /// <summary>
        /// Matched against the lowercased FileInfo.Extension, so entries must be lowercase and keep
        /// the leading dot.
        /// </summary>
        private readonly List<string> _extensionsToClear = new List<string> { ".bm", ".mrgc", ".pchunk" };

        private readonly ILog _logger = LogManager.GetLogger(typeof(ClearCache));

        /// <summary>
        /// Volatile because StopClearCache writes it from another thread while the deletion loop
        /// reads it before each file.
        /// </summary>
        private volatile bool _isInProgress;

        /// <summary>
        /// Set when a delete fails with an I/O or access error; the file is logged and the run
        /// continues.
        /// </summary>
        public bool ExceptionOccurred { get; private set; }

        public void GetInfo(ClearCacheInfo clearCacheInfo)
        {
            // Totals restart from zero; in-use files are counted here, so the figures can exceed
            // what ExecuteClearCache removes.
            clearCacheInfo.FileCount = 0;
            clearCacheInfo.Size = 0;

            var tempDirectoryInfo = new DirectoryInfo(DirectoryProvider.GetViewerTempDirectory());
            var files = tempDirectoryInfo.EnumerateFiles("*", SearchOption.AllDirectories);
            foreach (var fileInfo in files)
            {
                if (_extensionsToClear.Contains(fileInfo.Extension.ToLowerInvariant()) || fileInfo.FullName.Contains(DirectoryProvider.IndexesCacheDirectory))
                {
                    clearCacheInfo.FileCount++;
                    clearCacheInfo.Size += fileInfo.Length;
                }
            }
        }

        public void ExecuteClearCache()
        {
            var directoriesInUse = GetDirectoriesInUse();
            var tempDirectoryInfo = new DirectoryInfo(DirectoryProvider.GetViewerTempDirectory());
            // Directory exclusion is a case-insensitive prefix match on the full path, e.g. in-use
            // C:\T\m1 drops C:\T\m1\a.bm; ToArray fixes the list before deletion starts.
            var allFiles = tempDirectoryInfo.GetFiles("*", SearchOption.AllDirectories).Where(file => !directoriesInUse.Any(directory => file.FullName.StartsWith(directory, StringComparison.OrdinalIgnoreCase))).ToArray();

            // In-use files, unlike directories, are matched by exact full path through the set's
            // lookup.
            var filesInUse = GetFilesInUse();

            _isInProgress = true;

            try
            {
                var total = allFiles.Length;
                var value = 0;

                // BeginInvoke raises the event asynchronously so the loop does not wait for
                // handlers.
                ClearCacheProgressChanged?.BeginInvoke(this, new ClearCacheProgressChangedEventArgs { ProgressValue = value, ProgressTotal = total }, null, null);

                foreach (var fileInfo in allFiles)
                {
                    if (!_isInProgress)
                    {
                        // The finally block still runs and resets the flag.
                        return;
                    }

                    if (_extensionsToClear.Contains(fileInfo.Extension.ToLowerInvariant()) || fileInfo.FullName.Contains(DirectoryProvider.IndexesCacheDirectory))
                    {
                        if (!filesInUse.Contains(fileInfo.FullName))
                        {
                            try
                            {
                                fileInfo.Delete();
                            }
                            catch (IOException ex)
                            {
                                ExceptionOccurred = true;

                                _logger.Warn("Can not delete file", ex);
                            }
                            catch (UnauthorizedAccessException ex)
                            {
                                ExceptionOccurred = true;

                                _logger.Warn("Can not delete file", ex);
                            }
                        }

                        // Counts each matching file, including ones skipped as in use or that
                        // failed to delete.
                        value++;
                        ClearCacheProgressChanged?.BeginInvoke(this, new ClearCacheProgressChangedEventArgs { ProgressValue = value, ProgressTotal = total }, null, null);
                    }
                }
            }
            finally
            {
                _isInProgress = false;
            }
        }

        protected virtual HashSet<string> GetFilesInUse()
        {
            return ViewerExtension.Instance.FilesInUseContainer.GetFilesInUse();
        }

        protected virtual HashSet<string> GetDirectoriesInUse()
        {
            return ViewerExtension.Instance.FilesInUseContainer.GetDirectoriesInUse();
        }

        public void StopClearCache()
        {
            _isInProgress = false;
        }

        public string Title => Resources.ClearCacheForBim;

        public event EventHandler<ClearCacheProgressChangedEventArgs> ClearCacheProgressChanged;
    }
}
