using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.Api.Contracts
{
    /// <summary>
    /// File bodies in the archive of the session's database: chunked reads and writes by file id, and
    /// a server-side list of the archive's files that a client pages through (prepare, enumerate,
    /// close). The sync "IFileArchiveApi" is served over this interface.
    /// </summary>
    public interface IFileArchiveAsyncApi
    {
        Task<byte[]> GetFileChunkAsync(Guid id, long pos, int count);
        Task PutFileChunkAsync(Guid id, byte[] buffer, long pos);
        Task PutFileChunkAsync(Guid id, byte[] buffer, long pos, bool isLast);
        Task<long> GetFilePositionAsync(Guid id);
        Task PutFileInArchiveAsync(DFileBody fileBody);
        Task<(Guid ListId, int FilesCount)> PrepareFileListAsync();
        Task<IEnumerable<(Guid fileId, Guid objectId)>> EnumerateFileListAsync(Guid listId, int offset, int count);
        Task CloseFileListAsync(Guid listId);
    }
}
