/*
 * Reads a model part's search index through the file provider and extracts it into a new folder
 * under the index cache directory, one folder per call. Each folder is remembered so that Dispose
 * can delete it. A shared lock serialises extraction and cleanup across threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.Bim.DataProvider.Data.Interfaces;
using Welletec.Pilot.Bim.Search.SDK.Services;
using log4net;

namespace Welletec.Pilot.Bim.DataProvider.Search
{
    public class SearchIndexStorage : ISearchIndexStorage
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SearchIndexStorage));
        private readonly IDataFileProvider _fileProvider;
        private readonly object _lock = new object();
        private readonly List<string> _indexDirsToDelete = new List<string>();

        public SearchIndexStorage(IDataFileProvider fileProvider)
        {
            _fileProvider = fileProvider;
        }

        public IndexBmFile ExtractIndexes(Guid modelPartId, string displayName, IDataFile indexFile)
        {
            // Without an index file nothing is created and null is returned, so callers must
            // handle a missing index.
            if (indexFile == null)
            {
                Logger.Info($"Index file wasn't found for {modelPartId}, name: {displayName}. Model full rebuild is required for searching.");
                return null;
            }

            // A new GUID-named folder per call keeps repeated extractions for the same part from
            // writing over each other.
            var indexesDirectory = Path.Combine(DirectoryProvider.IndexesCacheDirectory, Guid.NewGuid().ToString());

            lock (_lock)
            {
                Directory.CreateDirectory(indexesDirectory);
                // The folder is recorded before the download starts, so Dispose removes it even if
                // extraction throws partway.
                _indexDirsToDelete.Add(indexesDirectory);

                var indexFilename = $"{modelPartId}{".indexbm2"}";
                var indexFullPath = Path.Combine(indexesDirectory, indexFilename);
                DownloadZipIndexFileAndExtractInto(indexFile, indexFullPath);

                // The timestamp returned is the index file's modification time, not the time of
                // extraction.
                return new IndexBmFile(indexFile.Modified, indexFullPath);
            }
        }

        private void DownloadZipIndexFileAndExtractInto(IDataFile iFile, string destination)
        {
            using (var bmIndexesStream = _fileProvider.OpenRead(iFile))
            {
                SearchIndexReaderService.ExtractBmIndexesIntoFile(bmIndexesStream, destination);
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                // The list is never cleared, so a second Dispose retries the same folders. The
                // existence check skips folders that are already gone.
                foreach (var indexDir in _indexDirsToDelete)
                {
                    DeleteDirectorySafe(indexDir);
                }
            }
        }

        private static void DeleteDirectorySafe(string path)
        {
            // Only IOException is caught and logged. Other exceptions, such as
            // UnauthorizedAccessException, propagate out of Dispose and stop the loop.
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (IOException ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }
    }
}
