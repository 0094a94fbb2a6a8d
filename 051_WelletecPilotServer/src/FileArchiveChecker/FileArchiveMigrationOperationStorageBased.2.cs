/*
 * Migration variant that rewrites file records through one storage writer passed in at
 * construction, and that also offers a separate copy-and-move of a single file.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    public class FileArchiveMigrationOperationStorageBased : FileArchiveMigrationOperation
    {
        private readonly IServerStorage _writer;

        public FileArchiveMigrationOperationStorageBased(string databaseName,
            IDatabaseConnectionData connectionData,
            IServerStorage writer, 
            IFileArchiveAsync fileArchive, 
            Guid faFrom,
            Guid idTo,
            DateTime from,
            DateTime to,
            bool all,
            bool actual,
            string extMask,
            Guid parentObjectId,
            IFileArchiveOperationLogger logger,
            IServerStorageFactory serverStorageFactory) : base(databaseName, 
                connectionData,
                fileArchive, 
                faFrom, 
                idTo, 
                from, 
                to, 
                all, 
                actual, 
                extMask,
                parentObjectId,
                logger,
                serverStorageFactory)
        {
            _writer = writer;
            // Started only after _writer is set, since the background work calls
            // MoveFileInFaTablesAsync, which uses it.
            Task.Factory.StartNew(CreateTaskAsync, _cts.Token);
        }
        
        protected override async Task MoveFileInFaTablesAsync(Guid fileId, Guid objectId, Guid faToId)
        {
            await _writer.MediateMoveFileBetweenFasAsync(fileId, objectId, faToId);
        }

        /// <summary>
        /// Runs the same copy, record move and source delete as the main migration, but for one
        /// file, with archives and storage supplied by the caller; copying still uses the strategy
        /// chosen for the constructor's archive pair, and a failed copy returns without moving or
        /// deleting anything.
        /// </summary>
        public async Task MoveFileAsync(Guid fileId, Guid objectId, Guid idFaTo, IFileArchiveAsync faFrom, IFileArchiveAsync faTo,
            IServerStoragePool serverStorage)
        {
            var success = await CopyFileAsync(fileId, faFrom, faTo);
            if (success)
            {
                await serverStorage.UseWriterAsync(async writer =>
                {
                    await writer.MediateMoveFileBetweenFasAsync(fileId, objectId, idFaTo);
                });
                await faFrom.DeleteFileFromArchiveAsync(fileId);
            }
        }
    }
}
