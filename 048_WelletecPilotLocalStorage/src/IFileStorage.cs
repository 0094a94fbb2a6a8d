/*
 * Disposable store of file contents keyed by file id, handing out FileStorageStream instances for
 * new or existing files. The second Create overload builds a file over a base stream, and base
 * links are kept through Get/SetBaseFileId. The store also tracks frozen and full flags, last
 * write time, length and size on disk for each file, maps object ids to their current file id, and
 * lists object ids awaiting commit.
 */
using System;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.LocalStorage.Cache;

namespace Welletec.Pilot.LocalStorage
{
    public interface IFileStorage : IDisposable
    {
        bool Exists(Guid fileId);
        FileStorageStream Create(INFile file);
        FileStorageStream Create(Guid fileId, FileStorageStream baseStream);
        FileStorageStream Open(Guid fileId);
        void Freeze(Guid fileId);
        bool IsFrozen(Guid fileId);

        bool IsFull(Guid fileId);
        void SetIsFull(Guid fileId, bool value);

        Guid? GetActualFileId(Guid objId);
        void SetActualFileId(Guid objId, Guid fileId);
        void ClearActualFileId(Guid objId);

        /// <summary>
        /// Nullable here, so a file with no base link can yield null.
        /// </summary>
        Guid? GetBaseFileId(Guid fileId);
        void SetBaseFileId(Guid fileId, Guid baseFileId);

        DPilotStorageFileInfo GetFileInfo(Guid fileId);
        long GetFileLength(Guid fileId);

        void SetLastWriteTime(Guid fileId, DateTime value);
        DateTime GetLastWriteTime(Guid fileId);

        bool DeleteFile(Guid fileId);
        void ClearData(Guid fileId);

        /// <summary>
        /// Size of the file with all parts on a disk
        /// </summary>
        long GetFileSizeOnDisk(Guid fileId);

        /// <summary>
        /// Returns count bytes of the file starting at the long position pos.
        /// </summary>
        byte[] GetRemoteFileChunk(Guid fileId, long pos, int count);

        bool IsAwaitingForCommit(Guid objId);
        void AddAwaitingForCommit(Guid objId);
        void RemoveAwaitingForCommit(Guid objId);

        IChunkSizeStrategy GetChunkSizeStrategy();
    }
}
