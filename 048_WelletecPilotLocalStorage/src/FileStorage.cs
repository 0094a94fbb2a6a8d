using System;
using System.IO;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage.Cache;
using Welletec.Pilot.LocalStorage.PlatformSpecific;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;

namespace Welletec.Pilot.LocalStorage
{
    /// <summary>
    /// The client's local file storage: file contents in sparse files under the "Files" folder
    /// (one revision a file, loaded from the server as it is read), and what is known about them
    /// (full, frozen, base revision, an object's actual file, objects awaiting commit) in the file
    /// storage database, written through its transaction thread.
    /// </summary>
    public class FileStorage : IFileStorage
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(FileStorage));

        private const string FILES_FOLDER_NAME = "Files";
        private const string METADATA_EXTENSION = ".metadata";

        private readonly string _rootFolder;
        private readonly IFileArchiveApi _downloadConnection;
        private readonly ISyncListener _syncListener;
        private readonly IChunkSizeStrategy _chunkSizeStrategy;
        private readonly FileStorageDatabase _database;
        private readonly FileStorageDatabaseThread _databaseThread;

        public FileStorage(string rootFolder, IFileArchiveApi downloadConnection, ISyncListener syncListener, string fileStorageDatabaseFileName, IChunkSizeStrategy chunkSizeStrategy)
        {
            _rootFolder = rootFolder ?? throw new ArgumentNullException(nameof(rootFolder));
            _downloadConnection = downloadConnection;
            _syncListener = syncListener;
            _chunkSizeStrategy = chunkSizeStrategy;
            _database = new FileStorageDatabase(fileStorageDatabaseFileName);
            _databaseThread = new FileStorageDatabaseThread(new FileStorageDatabaseCache(_database), _database);
        }

        public bool Exists(Guid fileId)
        {
            return File.Exists(GetFilePath(fileId));
        }

        /// <summary>
        /// A local copy of a file of the server; read-only, its content comes from the server.
        /// </summary>
        public FileStorageStream Create(INFile file)
        {
            var stream = RevisionStream.Create(file, GetFilePath(file.Id), _downloadConnection, _syncListener, this);
            stream.IsReadOnly = true;
            // The copy's time is the file's on the server, not the time it was downloaded.
            SetLastWriteTime(file.Id, file.Modified);
            return stream;
        }

        /// <summary>
        /// A new, writable revision over the given one, which becomes read-only.
        /// </summary>
        public FileStorageStream Create(Guid fileId, FileStorageStream baseStream)
        {
            baseStream.IsReadOnly = true;
            var stream = RevisionStream.Create(GetFilePath(fileId), fileId, baseStream, _downloadConnection, _syncListener, this);
            if (baseStream != FileStorageStream.Empty)
                SetBaseFileId(fileId, baseStream.FileId);
            return stream;
        }

        /// <summary>
        /// Opens the revision with its base chain; only an unfrozen revision that has a base is
        /// writable.
        /// </summary>
        public FileStorageStream Open(Guid fileId)
        {
            var baseFileId = GetBaseFileId(fileId);
            var baseStream = baseFileId == null ? FileStorageStream.Empty : Open(baseFileId.Value);
            var stream = RevisionStream.Open(GetFilePath(fileId), fileId, baseStream, _downloadConnection, _syncListener, this);
            stream.IsReadOnly = baseFileId == null || IsFrozen(fileId);
            return stream;
        }

        public void Freeze(Guid fileId) => _databaseThread.Freeze(fileId);

        public bool IsFrozen(Guid fileId) => _databaseThread.IsFrozen(fileId);

        public bool IsFull(Guid fileId) => Exists(fileId) && _databaseThread.GetIsFull(fileId);

        public void SetIsFull(Guid fileId, bool value) => _databaseThread.SetIsFull(fileId, value);

        public Guid? GetActualFileId(Guid objId)
        {
            var fileId = _databaseThread.GetActualFileId(objId);
            return fileId == Guid.Empty ? null : fileId;
        }

        public void SetActualFileId(Guid objId, Guid fileId) => _databaseThread.SetActualFileId(objId, fileId);

        public void ClearActualFileId(Guid objId) => _databaseThread.SetActualFileId(objId, Guid.Empty);

        public Guid? GetBaseFileId(Guid fileId)
        {
            var baseFileId = _databaseThread.GetBaseFileId(fileId);
            return baseFileId == Guid.Empty ? null : baseFileId;
        }

        public void SetBaseFileId(Guid fileId, Guid baseFileId) => _databaseThread.SetBaseFileId(fileId, baseFileId);

        public DPilotStorageFileInfo GetFileInfo(Guid fileId) => _databaseThread.GetFileInfo(fileId);

        public long GetFileLength(Guid fileId) => new FileInfo(GetFilePath(fileId)).Length;

        /// <summary>
        /// A time saved with SetLastWriteTime wins over the time of the local file; without a
        /// local file it is default.
        /// </summary>
        public DateTime GetLastWriteTime(Guid fileId)
        {
            var metadataPath = GetFilePath(fileId) + METADATA_EXTENSION;
            if (File.Exists(metadataPath))
            {
                var bytes = File.ReadAllBytes(metadataPath);
                if (bytes.Length >= 8)
                    return DateTime.FromBinary(BitConverter.ToInt64(bytes, 0));
            }
            return File.Exists(GetFilePath(fileId)) ? new FileInfo(GetFilePath(fileId)).LastWriteTimeUtc : default;
        }

        public void SetLastWriteTime(Guid fileId, DateTime value)
        {
            var metadataPath = GetFilePath(fileId) + METADATA_EXTENSION;
            Directory.CreateDirectory(Path.GetDirectoryName(metadataPath));
            File.WriteAllBytes(metadataPath, BitConverter.GetBytes(value.ToBinary()));
        }

        /// <summary>
        /// Removes the local copy, its range map and what the database knows of it.
        /// </summary>
        public bool DeleteFile(Guid fileId)
        {
            var path = GetFilePath(fileId);
            if (!File.Exists(path))
                return false;
            try
            {
                RangedFileHelper.Delete(path);
                File.Delete(path + METADATA_EXTENSION);
            }
            catch (IOException e)
            {
                Logger.Info($"The file {fileId} can not be deleted: {e.Message}");
                return false;
            }
            _databaseThread.RemoveFileInfo(fileId);
            return true;
        }

        public void ClearData(Guid fileId)
        {
            if (!Exists(fileId))
                return;
            using (var stream = Open(fileId))
                stream.ClearData();
        }

        public long GetFileSizeOnDisk(Guid fileId) => FileSizeHelper.GetFileSizeOnDisk(GetFilePath(fileId));

        public byte[] GetRemoteFileChunk(Guid fileId, long pos, int count) => _downloadConnection.GetFileChunk(fileId, pos, count);

        public bool IsAwaitingForCommit(Guid objId) => _databaseThread.IsAwaitingForCommit(objId);

        public void AddAwaitingForCommit(Guid objId) => _databaseThread.AddAwaitingForCommit(objId);

        public void RemoveAwaitingForCommit(Guid objId) => _databaseThread.RemoveAwaitingForCommit(objId);

        public IChunkSizeStrategy GetChunkSizeStrategy() => _chunkSizeStrategy;

        private string GetFilePath(Guid fileId)
        {
            return DirectoryHelper.GetFileArchivePath(fileId, Path.Combine(_rootFolder, FILES_FOLDER_NAME));
        }

        public void Dispose()
        {
            _databaseThread.Dispose();
            _database.Dispose();
        }
    }
}
