/*
 * Picks the file archive that serves a file id for reading, writing or uploading; only the read
 * path is asynchronous and takes an IFileAccess.
 */
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    interface IFileByGuidAccessStrategy
    {
        Task<IFileArchiveAsync> GetFAforReadAsync(Guid fileId, IFileAccess fileAccess);
        IFileArchiveAsync GetFAforWrite(Guid fileId);
        IFileArchiveAsync GetFAforUpload(Guid fileId);
    }
}
