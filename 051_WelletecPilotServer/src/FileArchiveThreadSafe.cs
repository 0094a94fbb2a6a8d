/*
 * Serializes access to a wrapped file archive per file id. Writes (putting a chunk, putting a
 * whole file, deleting) each take an exclusive async lock for that id. Reads (getting a chunk,
 * reading the position, opening a stream) share a reader lock for it. Locks come from a dictionary
 * keyed by id, so calls on different ids never wait on each other. Management and container
 * members, along with Exists, IsTemp, RootFolder and Id, are forwarded without locking; the
 * management and container ones first require the wrapped object to implement the matching
 * interface and throw PilotServerException otherwise.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Nito.AsyncEx;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Thread-safe wrapper around the file archive object
    /// </summary>
    public class FileArchiveThreadSafe : IFileArchive, IDisposable, IFileArchiveManagement, IFileArchivesContainer
    {
        private readonly IFileArchive _fileArchive;
        /// <summary>
        /// Holds one reader-writer lock per file id, created on first use and kept so that every
        /// later call for the same id gets the same lock.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, AsyncReaderWriterLock> _asyncLockers = new ConcurrentDictionary<Guid, AsyncReaderWriterLock>();

        public FileArchiveThreadSafe(IFileArchive fileArchive)
        {
            _fileArchive = fileArchive;
        }

        public string RootFolder => _fileArchive.RootFolder;

        /// <summary>
        /// Takes no lock, so the answer can change while a write for the same id is running.
        /// </summary>
        public bool Exists(Guid id, out Guid faId) => _fileArchive.Exists(id, out faId);
        public bool IsTemp(Guid id) => _fileArchive.IsTemp(id);

        public Guid Id => _fileArchive.Id;

        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos)
        {
            // The lock is exclusive per id: two chunk writes to the same file run one after
            // another, while a write to file A and a read of file B proceed in parallel.
            await SafeWriteAsync(id, () => _fileArchive.PutFileChunkAsync(id, buffer, pos));
        }

        public async Task PutFileInArchiveAsync(DFileBody fileBody)
        {
            await SafeWriteAsync(fileBody.Id, () => _fileArchive.PutFileInArchiveAsync(fileBody));
        }

        public async Task DeleteFileFromArchiveAsync(Guid id)
        {
            await SafeWriteAsync(id, () => _fileArchive.DeleteFileFromArchiveAsync(id));
        }

        public async Task<byte[]> GetFileChunkAsync(Guid id, long pos, int count, IFileAccess fileAccess)
        {
            return await SafeReadAsync(id, () => _fileArchive.GetFileChunkAsync(id, pos, count, fileAccess));
        }

        public async Task<long> GetFilePositionAsync(Guid id)
        {
            return await SafeReadAsync(id, () => _fileArchive.GetFilePositionAsync(id));
        }

        public async Task<Stream> OpenReadAsync(Guid id, IFileAccess fileAccess)
        {
            return await SafeReadAsync(id, () => _fileArchive.OpenReadAsync(id, fileAccess));
        }

        public void Dispose() => _fileArchive.Dispose();

        // IFileArchiveManagement

        public async Task<IFileArchive> AddFileArchiveAsync(Guid id, string folder, string faName)
        {
            // Takes no per-file lock. If the wrapped archive does not implement
            // IFileArchiveManagement, this throws instead of delegating.
            var fileArchivesManagement = _fileArchive as IFileArchiveManagement 
                                         ?? throw new PilotServerException("FileArchive is not a multivolume object");
            return await fileArchivesManagement.AddFileArchiveAsync(id, folder, faName);
        }

        public async Task DeleteFileArchiveAsync(Guid id)
        {
            var fileArchivesManagement = _fileArchive as IFileArchiveManagement
                                         ?? throw new PilotServerException("FileArchive is not a multivolume object");
            await fileArchivesManagement.DeleteFileArchiveAsync(id);
        }

        public async Task SetWritableAsync(Guid id)
        {
            var fileArchivesManagement = _fileArchive as IFileArchiveManagement
                                         ?? throw new PilotServerException("FileArchive is not a multivolume object");
            await fileArchivesManagement.SetWritableAsync(id);
        }

        public bool CanAddFileArchive(Guid id, string folder)
        {
            var fileArchivesManagement = _fileArchive as IFileArchiveManagement
                                         ?? throw new PilotServerException("FileArchive is not a multivolume object");

            return fileArchivesManagement.CanAddFileArchive(id, folder);
        }

        public bool CanDeleteArchive(Guid id)
        {
            var fileArchivesManagement = _fileArchive as IFileArchiveManagement
                                         ?? throw new PilotServerException("FileArchive is not a multivolume object");

            return fileArchivesManagement.CanDeleteArchive(id);
        }

        public IFileArchive Get(Guid id)
        {
            var fileArchivesManagement = _fileArchive as IFileArchiveManagement
                                         ?? throw new PilotServerException("FileArchive is not a multivolume object");

            return fileArchivesManagement.Get(id);
        }

        // IFileArchivesContainer

        public bool IsEmpty
        {
            get
            {
                // Checks IFileArchivesContainer separately from IFileArchiveManagement, so a
                // wrapped object may support one set of members and throw on the other.
                var fileArchivesManagement = _fileArchive as IFileArchivesContainer
                                             ?? throw new PilotServerException("FileArchive is not a multivolume object");
                return fileArchivesManagement.IsEmpty;
            }
        }

        public IFileArchive Writable
        {
            get
            {
                var fileArchivesManagement = _fileArchive as IFileArchivesContainer
                                             ?? throw new PilotServerException("FileArchive is not a multivolume object");
                return fileArchivesManagement.Writable;
            }
        }

        public ReadOnlyCollection<IWritableFileArchive> Archives
        {
            get
            {
                var fileArchivesManagement = _fileArchive as IFileArchivesContainer
                                             ?? throw new PilotServerException("FileArchive is not a multivolume object");
                return fileArchivesManagement.Archives;
            }
        }

        /// <summary>
        /// Awaits the writer lock, which is granted only when no reader or writer holds this id's
        /// lock, then runs the action. The using block releases the lock after the action's task
        /// completes or throws, so a failing write does not leave the file locked.
        /// </summary>
        private async Task SafeWriteAsync(Guid id, Func<Task> writeAction)
        {
            using (var releaser = await GetLocker(id).WriterLockAsync())
            {
                await writeAction();
            }
        }

        /// <summary>
        /// Several readers of the same id can hold this lock at once, but none starts while a
        /// writer holds it. For OpenReadAsync the lock covers only the call that returns the
        /// stream; reads through that stream happen after the lock is released.
        /// </summary>
        private async Task<T> SafeReadAsync<T>(Guid id, Func<Task<T>> readAction)
        {
            using (await GetLocker(id).ReaderLockAsync())
            {
                return await readAction();
            }
        }

        /// <summary>
        /// GetOrAdd may run the factory more than once when two threads ask for a new id at the
        /// same moment, but only one lock is stored and returned to both, so they still share it.
        /// </summary>
        private AsyncReaderWriterLock GetLocker(Guid id)
        {
            return _asyncLockers.GetOrAdd(id, _ => new AsyncReaderWriterLock());
        }
    }
}
