/*
 * Keeps the server storage's file-archive records in step with an in-memory archive manager by
 * wrapping it. Each change is written to storage first through a writer and is then passed to the
 * wrapped manager, so a failed storage write leaves the in-memory list unchanged. Queries and
 * disposal go straight to the wrapped manager.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    public class ArchivesListWithEnvironment : IFileArchiveManagement, IDisposable
    {
        private readonly IServerStoragePool _serverStorage;
        private readonly IFileArchiveManagement _faManagement;

        public ArchivesListWithEnvironment(IFileArchiveManagement faManagement, IServerStoragePool serverStorage)
        {
            _faManagement = faManagement;
            _serverStorage = serverStorage;
        }

        public ReadOnlyCollection<IWritableFileArchive> Archives => _faManagement.Archives;

        /// <summary>
        /// Only the id and name are stored as a record; faRecord is used only by the wrapped
        /// manager to build the archive.
        /// </summary>
        public async Task<IFileArchiveAsync> AddFileArchiveAsync(Guid faId, FileArchiveRecord faRecord, string faName)
        {
            await _serverStorage.UseWriterAsync(async writer => { await writer.AddFileArchiveRecordAsync(faId, faName); });
            return await _faManagement.AddFileArchiveAsync(faId, faRecord, faName);
        }

        public async Task DeleteFileArchiveAsync(Guid id)
        {
            await _serverStorage.UseWriterAsync(async writer => { await writer.DeleteFileArchiveRecordAsync(id); });
            await _faManagement.DeleteFileArchiveAsync(id);
        }

        /// <summary>
        /// Every stored archive record is rewritten, each in its own writer call, with the last
        /// argument true only for the record whose first item equals id. For example, with archives
        /// A, B and C and id B, the records become false, true and false, and then the in-memory
        /// flags are switched to match.
        /// </summary>
        public async Task SetWritableAsync(Guid id)
        {
            var arr = await _serverStorage.Reader.GetFileArchivesAsync();
            foreach (var fa in arr)
            {
                await _serverStorage.UseWriterAsync(async writer => { await writer.UpdateFileArchiveRecordAsync(fa.Item1, fa.Item2, fa.Item3, fa.Item1 == id); });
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
