/*
 * Migration variant that moves each file record by borrowing a writer from a storage pool for that
 * one call.
 */
using System;
using System.Threading.Tasks;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    public class FileArchiveMigrationOperationStoragePoolBased : FileArchiveMigrationOperation
    {
        private readonly IServerStoragePool _pool;

        public FileArchiveMigrationOperationStoragePoolBased(string databaseName,
            IDatabaseConnectionData connectionData,
            IServerStoragePool pool,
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
            _pool = pool;
            // Started after _pool is set, because moving each record needs it.
            Task.Factory.StartNew(CreateTaskAsync, _cts.Token);
        }
        
        protected override async Task MoveFileInFaTablesAsync(Guid fileId, Guid objectId, Guid faToId)
        {
            // A writer is taken from the pool for each record rather than held for the whole run;
            // the call inside is the same record move the storage-based variant makes.
            await _pool.UseWriterAsync(async writer =>
            {
                await writer.MediateMoveFileBetweenFasAsync(fileId, objectId, faToId);
            });
        }
    }
}
