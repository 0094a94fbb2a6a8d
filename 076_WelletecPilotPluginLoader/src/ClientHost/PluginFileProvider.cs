using System;
using System.IO;
using Welletec.Pilot.LocalStorage;
using Welletec.Pilot.SDK;

namespace Welletec.Pilot.PluginLoader.ClientHost
{
    /// <summary>
    /// The plug-ins' file provider over the client's local file storage: a file is read from the
    /// storage by its body id, and removing it deletes only the local copy.
    /// </summary>
    public class PluginFileProvider : IFileProvider
    {
        private readonly IFileStorage _fileStorage;

        public PluginFileProvider(IFileStorage fileStorage)
        {
            _fileStorage = fileStorage;
        }

        public bool Exists(Guid fileId)
        {
            return _fileStorage.Exists(fileId);
        }

        public bool IsFull(Guid fileId)
        {
            return _fileStorage.IsFull(fileId);
        }

        public Stream OpenRead(IFile file)
        {
            return _fileStorage.Open(file.Id);
        }

        public byte[] GetRemoteFileChunk(Guid fileId, long pos, int count)
        {
            return _fileStorage.GetRemoteFileChunk(fileId, pos, count);
        }

        public long GetFileSizeOnDisk(Guid fileId)
        {
            return _fileStorage.GetFileSizeOnDisk(fileId);
        }

        public void DeleteLocalFile(Guid fileId)
        {
            _fileStorage.DeleteFile(fileId);
        }
    }
}
