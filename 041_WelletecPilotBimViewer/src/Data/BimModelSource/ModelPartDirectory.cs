/*
 * Builds paths of the form temp/databaseId/coordinationModelId/modelPartId, with each id in
 * Guid.ToString() form. When createDirectories is true, a folder is made the first time a path
 * inside it is requested. A DateTime snapshot names a file by its ticks in the part folder. A Guid
 * snapshot gets a folder of its own, with cache.mrgc inside.
 */
using System;
using System.IO;
using Welletec.Pilot.Bim.DataProvider;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.BimViewer.Data.BimModelSource
{
    /// <summary>
    /// A model part's folder in the viewer's temp folder (database, coordination model, model
    /// part): the downloaded files to merge by file id, each snapshot's merged cache in a folder of
    /// its own.
    /// </summary>
    public class ModelPartDirectory : IModelPartDirectory
    {
        private const string CACHE_EXTENSION = ".mrgc";
        private const string CACHE_FILE_NAME = "cache";

        private readonly string _directory;
        private readonly string _fileExtension;
        private readonly bool _createDirectories;

        public ModelPartDirectory(Guid databaseId, Guid coordinationModelId, Guid modelPartId, string fileExtension, bool createDirectories)
        {
            _directory = Path.Combine(DirectoryProvider.GetViewerTempDirectory(), databaseId.ToString(), coordinationModelId.ToString(), modelPartId.ToString());
            _fileExtension = fileExtension;
            _createDirectories = createDirectories;
        }

        public string GetSnapshotCachePath(DateTime snapshot)
        {
            // The snapshot's ticks give a file name that is unique per instant, so a snapshot
            // whose Ticks is 100 maps to "100.mrgc" in the part folder.
            return Path.Combine(GetDirectory(_directory), snapshot.Ticks + CACHE_EXTENSION);
        }

        public string GetSnapshotCacheDirectory(Guid snapshot)
        {
            return GetDirectory(Path.Combine(_directory, snapshot.ToString()));
        }

        public string GetSnapshotCachePath(Guid snapshot)
        {
            return Path.Combine(GetSnapshotCacheDirectory(snapshot), CACHE_FILE_NAME + CACHE_EXTENSION);
        }

        public string GetFileToMergePath(IFile file)
        {
            // _fileExtension is appended as it stands, while Path.Combine adds only separators.
            // The extension must therefore carry its own dot, as CACHE_EXTENSION does.
            return Path.Combine(GetDirectory(_directory), file.Id + _fileExtension);
        }

        public string GetSingleFileCachePath()
        {
            return Path.Combine(GetDirectory(_directory), CACHE_FILE_NAME + CACHE_EXTENSION);
        }

        public void Clear()
        {
            // The existence check avoids the DirectoryNotFoundException that Directory.Delete
            // throws for a missing folder. The recursive delete also removes every snapshot folder
            // and cache.
            if (Directory.Exists(_directory))
                Directory.Delete(_directory, true);
        }

        private string GetDirectory(string directory)
        {
            // Directory.CreateDirectory also makes any missing parent folders. With
            // createDirectories false, the path is returned even if the folder does not exist.
            if (_createDirectories && !Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            return directory;
        }
    }
}
