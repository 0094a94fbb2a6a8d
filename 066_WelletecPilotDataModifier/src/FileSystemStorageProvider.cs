/*
 * Stores files in a root folder and keeps an id-to-path map. `Open` can read only ids that
 * `Create` or `Register` have added to that map. `OnDeleted` drops the mapping and removes the
 * copy under the root path.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Welletec.Pilot.DataModifier
{
    public class FileSystemStorageProvider : IFileStorageProvider
    {
        private readonly string _rootPath;
        /// <summary>
        /// The map is the only thing `Open` consults; a file on disk that was never registered
        /// cannot be opened.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, string> _files = new ConcurrentDictionary<Guid, string>();

        public FileSystemStorageProvider(string rootPath)
        {
            _rootPath = rootPath;
        }

        /// <summary>
        /// Accepts any existing path, inside the root or not. A second call with the same id
        /// replaces the stored path.
        /// </summary>
        public string Register(Guid fileId, string filePath)
        {
            if (fileId == Guid.Empty)
                throw new ArgumentNullException(nameof(fileId));

            if (!File.Exists(filePath))
                throw new FileNotFoundException($"File: {filePath} not found");

            _files[fileId] = filePath;
            return filePath;
        }

        public Stream Create(Guid newFileId)
        {
            // The file name is the id's default string form, which is the same name `OnDeleted`
            // rebuilds.
            var filePath = Path.Combine(_rootPath, newFileId.ToString());
            // `File.Create` truncates an existing file of that name. The file must exist before
            // `Register`, which throws otherwise.
            var file = File.Create(filePath);
            Register(newFileId, filePath);
            return file;
        }

        public Stream Open(Guid id)
        {
            string file;
            if (_files.TryGetValue(id, out file))
            {
                // Read-only with shared read, so several readers can have the same file open at
                // once.
                return File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read);
            }

            throw new Exception($"File {id} not registered. Register it before opening");
        }

        public void OnDeleted(Guid objId, IEnumerable<Guid> fileIds)
        {
            // The ids are materialized once so the input sequence is enumerated a single time.
            var ids = fileIds.ToList();
            foreach (var fileId in ids)
            {
                _files.TryRemove(fileId, out _);
                // Only the copy at root/id is deleted; a path registered from elsewhere is just
                // forgotten.
                var filePath = Path.Combine(_rootPath, fileId.ToString());
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
        }
    }
}
