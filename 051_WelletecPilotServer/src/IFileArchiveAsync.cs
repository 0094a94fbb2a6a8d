/*
 * Disposable file archive identified by a Guid and a root folder. Files are written in chunks at
 * given positions. Reads take an IFileAccess argument.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public interface IFileArchiveAsync : IDisposable
    {
        string RootFolder { get;}
        Guid Id { get; }

        /// <summary>
        /// The result pairs a bool with a Guid.
        /// </summary>
        Task<(bool, Guid)> ExistsAsync(Guid id);
        bool IsTemp(Guid id);
        Task PutFileChunkAsync(Guid id, byte[] buffer, long pos);
        /// <summary>
        /// This overload adds an isLast flag, so the caller can mark the final chunk of a file.
        /// </summary>
        Task PutFileChunkAsync(Guid id, byte[] buffer, long pos, bool isLast);

        Task<long> GetFilePositionAsync(Guid id);
        Task<Guid> PutFileInArchiveAsync(DFileBody fileBody);
        Task<byte[]> GetFileChunkAsync(Guid id, long pos, int count, IFileAccess fileAccess);
        Task DeleteFileFromArchiveAsync(Guid id);
        Task<Stream> OpenReadAsync(Guid id, IFileAccess fileAccess);

    }
}
