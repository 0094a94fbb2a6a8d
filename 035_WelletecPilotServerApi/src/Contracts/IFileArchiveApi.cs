using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// Synchronous form of IFileArchiveAsyncApi, as clients call it; each method is served by its
    /// ...Async counterpart with the same parameters.
    /// </summary>
    public interface IFileArchiveApi
    {
        byte[] GetFileChunk(Guid id, long pos, int count);
        void PutFileChunk(Guid id, byte[] buffer, long pos);
        void PutFileChunk(Guid id, byte[] buffer, long pos, bool isLast);
        long GetFilePosition(Guid id);
        void PutFileInArchive(DFileBody fileBody);
        (Guid, int) PrepareFileList();
        IEnumerable<(Guid Id, Guid FileId)> EnumerateFileList(Guid listId, int offset, int count);
        void CloseFileList(Guid listId);
    }
}
