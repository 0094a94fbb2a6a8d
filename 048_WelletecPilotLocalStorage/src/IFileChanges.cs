/*
 * Obsolete writable extension of IFileChangesReadOnly. It records pending edits to one file as
 * numbered byte parts plus a new length, attributes and timestamps, and it can freeze, revise or
 * delete them.
 */
using System;
using System.IO;

namespace Welletec.Pilot.LocalStorage
{
    [Obsolete("use the IFileStorage instead")]
    public interface IFileChanges : IFileChangesReadOnly
    {
        FrozenChanges FreezeChanges();
        void DeleteFrozenChanges(FrozenChanges changes);
        void MakeRevision();
        void SetEditingFile(Guid fileId);
        void WritePart(int part, byte[] bytes);
        void SetNewLength(long length);
        void SetNewAttributes(FileAttributes attr);
        void SetNewCreationTime(DateTime dateTime);
        void SetNewLastAccessTime(DateTime dateTime);
        void SetNewLastWriteTime(DateTime dateTime);
        void DeleteChanges();
    }
}
