/*
 * Maps file ids to paths on disk, storing new files under the root directory by id. Open works
 * only for ids already registered through Register or Create. Dispose clears the map and
 * recursively deletes the root, ignoring errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server.Api
{
    public class FileSystemStorageProvider : IFileStorageProvider, System.IDisposable
    {
        private readonly string _rootPath;
        private readonly Dictionary<Guid, string> _files = new Dictionary<Guid, string>();

        public FileSystemStorageProvider(string rootPath)
        {
            _rootPath = rootPath;
        }

        public string Register(Guid fileId, string filePath)
        {
            if (fileId == Guid.Empty)
                throw new ArgumentNullException(nameof(fileId));
            if (!File.Exists(filePath))
                throw new FileNotFoundException($"File: {filePath} not found");

            // A repeated id replaces its earlier path.
            _files[fileId] = filePath;
            return filePath;
        }

        public Stream Create(Guid fileId)
        {
            var path = Path.Combine(_rootPath, fileId.ToString());
            var stream = File.Create(path);
            // Registered after File.Create so the existence check in Register passes; an existing
            // file of that name is truncated.
            Register(fileId, path);
            return stream;
        }

        public Stream Open(Guid id)
        {
            if (_files.TryGetValue(id, out var path))
                return File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);

            throw new Exception($"File {id} not registered. Register it before opening");
        }

        public void ClearActualFileId(Guid objId)
        {
            _files.Remove(objId);
            // Deletes only the file named by the id under the root, not a path registered from
            // elsewhere; errors are ignored.
            var path = Path.Combine(_rootPath, objId.ToString());
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch { }
        }

        public void OnDeleted(Guid objId, IEnumerable<Guid> fileIds) => ClearActualFileId(objId);

        public void Dispose()
        {
            _files.Clear();
            try
            {
                if (Directory.Exists(_rootPath))
                    Directory.Delete(_rootPath, true);
            }
            catch { }
        }
    }
}
