/*
 * Keeps files on disk under a root folder, with up to three sidecar files beside each one in the
 * same archive directory. A ".base" file holds the id of the file it was created over, a
 * ".readonly" marker freezes it, and a ".metadata" file holds a stored last-write time. A separate
 * Rels folder maps object ids to their current file id. Open follows the ".base" links recursively
 * and hands the base stream, the download connection, the sync listener and this storage to
 * RevisionStream. The read-only flag of the returned stream is then set from the base link and the
 * freeze marker.
 */
using System;
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage.Cache;
using Welletec.Pilot.LocalStorage.PlatformSpecific;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.LocalStorage
{
    [Obsolete("Use the FileStorage class instead")]
    public partial class FileStorageFileSystem : IFileStorage, IDisposable
    {
        #region Constants

        /// <summary>
        /// Subfolder of the root that holds file data and the per-file sidecar files.
        /// </summary>
        private const string FILES_FOLDER_NAME = "Files";
        /// <summary>
        /// Subfolder of the root that holds one entry per object id, whose 16 bytes are that
        /// object's current file id.
        /// </summary>
        private const string RELS_FOLDER_NAME = "Rels";

        #endregion

        #region Fields

        private readonly string _rootFolder;
        /// <summary>
        /// Passed to each RevisionStream and also called directly by GetRemoteFileChunk.
        /// </summary>
        private readonly IFileArchiveApi _downloadConnection;
        private readonly ISyncListener _syncListener;

        #endregion

        #region Constructors

        public FileStorageFileSystem(string rootFolder, IFileArchiveApi downloadConnection, ISyncListener syncListener)
        {
            _rootFolder = rootFolder;
            _downloadConnection = downloadConnection;
            _syncListener = syncListener;
        }      
        #endregion 

        #region Methods

        public bool Exists(Guid fileId)
        {
            return System.IO.File.Exists(GetFilePath(fileId, _rootFolder));
        }

        public FileStorageStream Create(INFile file)
        {
            // No ".base" link is written here, so a later Open of this id sees no base and opens
            // it read-only.
            var stream = RevisionStream.Create(file, GetFilePath(file.Id, _rootFolder), _downloadConnection, _syncListener, this);
            stream.IsReadOnly = true;
            return stream;
        }

        public FileStorageStream Create(Guid fileId, FileStorageStream baseStream)
        {
            // The base is marked read-only before it is wrapped. The ".base" link is written only
            // for a real base; passing FileStorageStream.Empty, as FileStorageProvider does,
            // leaves the file without one.
            baseStream.IsReadOnly = true;
            var stream = RevisionStream.Create(GetFilePath(fileId, _rootFolder), fileId, baseStream, _downloadConnection, _syncListener, this);
            if (baseStream != FileStorageStream.Empty)
                SetBaseFileId(fileId, baseStream.FileId);
            return stream;
        }

        public FileStorageStream Open(Guid fileId)
        {
            // The base chain is opened recursively. If A's ".base" names B and B's names C, then C
            // is opened first, B is opened over C, and A is opened over B.
            var baseFileId = GetBaseFileId(fileId);
            var filePath = GetFilePath(fileId, _rootFolder);
            var baseStream = baseFileId == null ? FileStorageStream.Empty : Open(baseFileId.Value);
            var stream = RevisionStream.Open(filePath, fileId, baseStream, _downloadConnection, _syncListener, this);
            // Only a file that has a real base and no freeze marker is writable. A file without a
            // base, or a frozen one, is opened read-only.
            stream.IsReadOnly = IsFrozen(fileId) || baseFileId == null;
            return stream;
        }

        public void Freeze(Guid fileId)
        {
            // Freezing only creates an empty marker file. The handle from File.Create is closed at
            // once, and the archive directory must already exist.
            System.IO.File.Create(GetReadOnlyInfoFilePath(fileId)).Close();
        }

        public bool IsFrozen(Guid fileId)
        {
            return System.IO.File.Exists(GetReadOnlyInfoFilePath(fileId));
        }

        public bool IsFull(Guid fileId)
        {
            // A missing local file counts as not full. Otherwise the whole base chain is opened
            // just to read IsFull, then disposed.
            if (!Exists(fileId))
                return false;

            using (var stream = Open(fileId))
                return stream.IsFull;
        }


        public long GetFileLength(Guid fileId)
        {
            var filePath = GetFilePath(fileId, _rootFolder);
            // This is the length of the local file. FileInfo.Length throws when the file does not
            // exist.
            var info = new FileInfo(filePath);
            return info.Length;
        }

        public DateTime GetLastWriteTime(Guid fileId)
        {
            // A time stored by SetLastWriteTime wins. Without it, or when it cannot be read, the
            // file system's UTC write time is used.
            DateTime? lastWriteTime = TryGetLastWriteTime(fileId);
            if (lastWriteTime != null)
                return lastWriteTime.Value;

            var filePath = GetFilePath(fileId, _rootFolder);
            var info = new FileInfo(filePath);
            return info.LastWriteTimeUtc;
        }

        public void SetLastWriteTime(Guid fileId, DateTime value)
        {
            string metadataPath = GetFileMetadataPath(fileId);
            // Ticks are stored as 8 bytes in the machine's byte order. Reading them back with
            // FromBinary gives the same ticks but DateTimeKind.Unspecified, because plain ticks
            // leave the kind bits at zero.
            System.IO.File.WriteAllBytes(metadataPath, BitConverter.GetBytes(value.Ticks));
        }

        private DateTime? TryGetLastWriteTime(Guid fileId)
        {
            try
            {
                string metadataPath = GetFileMetadataPath(fileId);
                if (!System.IO.File.Exists(metadataPath))
                    return null;

                return DateTime.FromBinary(BitConverter.ToInt64(System.IO.File.ReadAllBytes(metadataPath), 0));
            }
            catch (Exception)
            {
                // Any failure, such as a metadata file shorter than 8 bytes, becomes null so the
                // caller falls back to the file's own time.
                return null;
            }
        }

        public void ClearData(Guid fileId)
        {
            // Nothing happens when the file is absent. Otherwise the opened stream clears its own
            // data.
            if (!Exists(fileId))
                return;

            using (var stream = Open(fileId))
                stream.ClearData();
        }

        public long GetFileSizeOnDisk(Guid fileId)
        {
            var filePath = GetFilePath(fileId, _rootFolder);            
            // Unlike GetFileLength, this asks FileSizeHelper for the size the file takes on disk
            // rather than its logical length.
            return FileSizeHelper.GetFileSizeOnDisk(filePath);
        }

        public byte[] GetRemoteFileChunk(Guid fileId, long pos, int count)
        {
            // This goes straight to the server connection and neither reads nor fills local
            // storage.
            return _downloadConnection.GetFileChunk(fileId, pos, count);
        }

        public Guid? GetActualFileId(Guid objId)
        {
            var path = GetEditingFileIdPath(objId);
            if (!System.IO.File.Exists(path))
                return null;
            // The entry must hold exactly 16 bytes, as the Guid(byte[]) constructor requires.
            return new Guid(System.IO.File.ReadAllBytes(path));
        }

        public void SetActualFileId(Guid objId, Guid fileId)
        {
            var path = GetEditingFileIdPath(objId);
            var dir = Path.GetDirectoryName(path);
            if (dir == null)
                throw new InvalidOperationException();
            // The Rels archive directory is created on first use, and the write replaces any id
            // stored earlier.
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            System.IO.File.WriteAllBytes(path, fileId.ToByteArray());
        }

        public void ClearActualFileId(Guid objId)
        {
            var path = GetEditingFileIdPath(objId);
            // Only the object's Rels entry is removed; the file data it pointed to stays.
            System.IO.File.Delete(path);
        }

        public Guid? GetBaseFileId(Guid fileId)
        {
            var baseFileInfoFilePath = GetBaseFileInfoFilePath(fileId);
            if (!System.IO.File.Exists(baseFileInfoFilePath))
                return null;
            // The ".base" sidecar uses the same 16-byte Guid format as the Rels entries.
            return new Guid(System.IO.File.ReadAllBytes(baseFileInfoFilePath));
        }

        private void SetBaseFileId(Guid fileId, Guid baseFileId)
        {
            var path = GetBaseFileInfoFilePath(fileId);
            var dir = Path.GetDirectoryName(path);
            if (dir == null)
                throw new InvalidOperationException();
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            System.IO.File.WriteAllBytes(path, baseFileId.ToByteArray());
        }

        /// <summary>
        /// This is static, so a data path can be computed from a root folder without an instance;
        /// DirectoryHelper decides the layout under Files.
        /// </summary>
        public static string GetFilePath(Guid fileId, string rootFolder)
        {
            var filesFolderPath = Path.Combine(rootFolder, FILES_FOLDER_NAME);
            return DirectoryHelper.GetFilePath(fileId, filesFolderPath);
        }

        /// <summary>
        /// Sidecar files live in the archive directory that DirectoryHelper gives for the id, named
        /// after the id plus a suffix.
        /// </summary>
        private string GetBaseFileInfoFilePath(Guid fileId)
        {
            var filesFolderPath = Path.Combine(_rootFolder, FILES_FOLDER_NAME);
            var dir = DirectoryHelper.GetFileArchivePath(fileId, filesFolderPath);
            return Path.Combine(dir, String.Format("{0}.base", fileId));
        }

        private string GetReadOnlyInfoFilePath(Guid fileId)
        {
            var filesFolderPath = Path.Combine(_rootFolder, FILES_FOLDER_NAME);
            var dir = DirectoryHelper.GetFileArchivePath(fileId, filesFolderPath);
            return Path.Combine(dir, String.Format("{0}.readonly", fileId));
        }

        private string GetFileMetadataPath(Guid fileId)
        {
            var filesFolderPath = Path.Combine(_rootFolder, FILES_FOLDER_NAME);
            var dir = DirectoryHelper.GetFileArchivePath(fileId, filesFolderPath);
            return Path.Combine(dir, String.Format("{0}.metadata", fileId));
        }

        private string GetEditingFileIdPath(Guid objId)
        {
            var relsFolderPath = Path.Combine(_rootFolder, RELS_FOLDER_NAME);
            // A Rels entry is named by the bare object id, with no extension.
            return Path.Combine(DirectoryHelper.GetFileArchivePath(objId, relsFolderPath), objId.ToString());
        }

        #endregion
    }
}
