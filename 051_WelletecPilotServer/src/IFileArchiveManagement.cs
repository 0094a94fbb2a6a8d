/*
 * Disposable manager of file archives keyed by Guid. It lists them, adds one from a record and
 * name, deletes one, marks one writable and fetches one by id. CanAddFileArchive and
 * CanDeleteArchive are checks callers can make before acting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public interface IFileArchiveManagement : IDisposable
    {
        ReadOnlyCollection<IWritableFileArchive> Archives { get; }
        Task<IFileArchiveAsync> AddFileArchiveAsync(Guid id, FileArchiveRecord faRecord, string faName);
        Task DeleteFileArchiveAsync(Guid id);
        Task SetWritableAsync(Guid id);
        bool CanAddFileArchive(Guid id, string folder);
        bool CanDeleteArchive(Guid id);
        IFileArchiveAsync Get(Guid id);
    }
}
