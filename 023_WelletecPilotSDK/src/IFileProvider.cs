/*
 * File access by Guid: existence and completeness checks, reading, remote chunks, size on disk and
 * local deletion.
 */
using System;
using System.IO;

namespace Welletec.Pilot.SDK
{
    public interface IFileProvider
    {
        bool Exists(Guid fileId);
        bool IsFull(Guid fileId);
        Stream OpenRead(IFile file);
        /// <summary>
        /// pos is a long offset but count is an int, so one chunk is capped at int.MaxValue bytes.
        /// </summary>
        byte[] GetRemoteFileChunk(Guid fileId, long pos, int count);
        long GetFileSizeOnDisk(Guid fileId);
        void DeleteLocalFile(Guid fileId);
    }
}
