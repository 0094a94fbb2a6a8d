/*
 * Obsolete read side of pending file edits: the edited file id, whether any changes exist, byte
 * parts by index, and a new length, attributes and timestamps, each nullable so it may be absent.
 */
using System;
using System.IO;

namespace Welletec.Pilot.LocalStorage
{
    [Obsolete("use the IFileStorage instead")]
    public interface IFileChangesReadOnly
    {
        Guid GetEditingFile();
        bool HasChanges();
        byte[] ReadPart(int part);
        bool PartExists(int part);
        long? GetNewLength();
        FileAttributes? GetNewAttributes();
        DateTime? GetNewCreationTime();
        DateTime? GetNewLastAccessTime();
        DateTime? GetNewLastWriteTime();
    }
}
