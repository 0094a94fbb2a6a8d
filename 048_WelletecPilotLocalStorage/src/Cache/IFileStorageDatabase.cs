/*
 * Declares a disposable per-file record store keyed by Guid. It holds a fullness flag, a base-file
 * link, frozen state and file info for each file, maps object ids to their current file id, and
 * keeps a set of object ids awaiting commit.
 */
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.LocalStorage.Cache
{
    public interface IFileStorageDatabase : IDisposable
    {
        bool GetIsFull(Guid fileId);
        void SetIsFull(Guid fileId, bool value);
        Guid GetBaseFileId(Guid fileId);
        void SetBaseFileId(Guid fileId, Guid baseFileId);
        /// <summary>
        /// The nullable result lets an object with no mapped file return null, while GetBaseFileId
        /// above returns a plain Guid.
        /// </summary>
        Guid? GetActualFileId(Guid objId);
        void SetActualFileId(Guid objId, Guid fileId);
        void Freeze(Guid fileId);
        bool IsFrozen(Guid fileId);
        DPilotStorageFileInfo GetFileInfo(Guid fileId);
        IEnumerable<Guid> GetAwaitingForCommit();
        bool IsAwaitingForCommit(Guid objId);
        void AddAwaitingForCommit(Guid objId);
        void RemoveAwaitingForCommit(Guid objId);
        void RemoveFileInfo(Guid fileId);
    }
}
