/*
 * Keeps files in one archive folder and remembers the path for each file id. A path is registered
 * by Create as id.dat, by CreateFile with a given extension, or by OpenFile when it first
 * downloads the file through the file loader. Open and DeleteFile only act on ids registered this
 * way.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.BimServer.Process.Data
{
    class FileStorageProvider : IFileStorage, IFileStorageProvider
    {
        private readonly ConcurrentDictionary<Guid, string> _files = new ConcurrentDictionary<Guid, string>();
        private readonly string _fileArchiveFolder;
        private readonly IFileLoader _fileLoader;

        public FileStorageProvider(string fileArchiveFolder, IFileLoader fileLoader)
        {
            _fileArchiveFolder = fileArchiveFolder;
            _fileLoader = fileLoader;
            // The folder is created up front so that Create, CreateFile and downloads can write
            // into it.
            if (!Directory.Exists(fileArchiveFolder))
            {
                Directory.CreateDirectory(fileArchiveFolder);
            }
        }

        public Stream Create(Guid fileId)
        {
            var fileName = Path.Combine(_fileArchiveFolder, fileId + ".dat");
            _files[fileId] = fileName;
            // Create truncates an existing file, so no trailing bytes of an older, longer file
            // remain after a shorter write.
            return new FileStream(fileName, FileMode.Create);
        }

        public Stream Open(Guid id)
        {
            if (_files.TryGetValue(id, out string physicalPath))
            {
                return File.Open(physicalPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }

            // An id that was never created or downloaded here, or was already deleted, ends in
            // this exception even if a file with that name exists on disk.
            throw new FileNotFoundException("File not found", id.ToString());
        }

        public void OnDeleted(Guid objId, IEnumerable<Guid> fileIds)
        {
            
        }

        public string CreateFile(Guid fileId, string ext)
        {
            var fileName = Path.Combine(_fileArchiveFolder, fileId + ext);
            _files[fileId] = fileName;
            return fileName;
        }

        public void DeleteFile(Guid fileId)
        {
            // Unknown ids do nothing; a known id is forgotten and its file removed.
            if (_files.TryRemove(fileId, out string physicalPath))
                File.Delete(physicalPath);
        }

        public IFileInfo OpenFile(INFile file)
        {
            return OpenFile(file, file.Id);
        }

        public IFileInfo OpenFile(INFile file, Guid id)
        {
            // A cached path is reused; otherwise the file is downloaded and the returned path is
            // stored under the id.
            string filePath = _files.GetOrAdd(id, x => DownloadFile(file, id).PhysicalPath);
            return new FileInfoImpl(filePath);
        }

        private IFileInfo DownloadFile(INFile file, Guid id)
        {
            var ext = Path.GetExtension(file.Name);
            // Example: a file named model.ifc with id X is stored as X.ifc in the archive folder.
            var tmpName = Path.Combine(_fileArchiveFolder, id + ext);
            return _fileLoader.Download(file, tmpName);
        }
    }
}
