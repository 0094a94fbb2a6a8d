/*
 * Adds persistence to an archive manager. Each change to the set of file archives is first written
 * as a record through the server storage pool's writer, then passed to the wrapped
 * IFileArchiveManagement, which holds the live archives. Queries, the archive list and disposal go
 * straight to the wrapped instance. Because storage is written first, a failed write throws before
 * the live list is touched.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public class ArchivesListWithEnvironment : IFileArchiveManagement
    {
        private readonly IServerStoragePool _serverStorage;
        private readonly IFileArchiveManagement _faManagement;

        public ArchivesListWithEnvironment(IFileArchiveManagement faManagement, IServerStoragePool serverStorage)
        {
            _faManagement = faManagement;
            _serverStorage = serverStorage;
        }

        public ReadOnlyCollection<IWritableFileArchive> Archives => _faManagement.Archives;

        public async Task<IFileArchiveAsync> AddFileArchiveAsync(Guid faId, DataClasses.FileArchiveRecord faRecord, string faName)
        {
            await _serverStorage.UseWriterAsync(async writer =>
            {
                await writer.AddFileArchiveRecordAsync(faId, faName);
            });
            return await _faManagement.AddFileArchiveAsync(faId, faRecord, faName);
        }

        public async Task DeleteFileArchiveAsync(Guid id)
        {
            await _serverStorage.UseWriterAsync(async writer =>
            {
                await writer.DeleteFileArchiveRecordAsync(id);
            });
            await _faManagement.DeleteFileArchiveAsync(id);
        }

        /// <summary>
        /// Rewrites every stored archive record with its own name and creation date, setting the
        /// flag true only on the record whose Id equals id, so at most one stored record ends up
        /// writable. Each record gets its own writer call, and the live archives are switched only
        /// after all of them.
        /// </summary>
        public async Task SetWritableAsync(Guid id)
        {
            var fas = await _serverStorage.Reader.GetFileArchivesAsync();
            foreach (var fa in fas)
            {
                await _serverStorage.UseWriterAsync(async writer =>
                {
                    await writer.UpdateFileArchiveRecordAsync(fa.Id, fa.Name, fa.CreationDate, fa.Id == id);
                });
            }
            await _faManagement.SetWritableAsync(id);
        }

        public bool CanAddFileArchive(Guid id, string folder)
        {
            return _faManagement.CanAddFileArchive(id, folder);
        }

        public bool CanDeleteArchive(Guid id)
        {
            return _faManagement.CanDeleteArchive(id);
        }

        public IFileArchiveAsync Get(Guid id)
        {
            return _faManagement.Get(id);
        }

        public void Dispose()
        {
            _faManagement.Dispose();
        }
    }
}
