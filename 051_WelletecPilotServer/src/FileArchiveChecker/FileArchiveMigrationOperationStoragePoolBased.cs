/*
 * Implements the migration variant that borrows a writer from a storage pool for each table
 * update. The operations factory builds this variant.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.FileArchives;
using System;
using System.Threading.Tasks;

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
        IServerStorageFactory serverStorageFactory)
        : base(databaseName, connectionData, fileArchive, faFrom, idTo, from, to, all, actual, extMask, parentObjectId, logger, serverStorageFactory)
    {
      _pool = pool;
      // The pool is assigned before the task starts, since each record's table update needs it.
      _ = Task.Factory.StartNew(CreateTaskAsync, _cts.Token);
    }

    protected override async Task MoveFileInFaTablesAsync(Guid fileId, Guid objectId, Guid faToId)
    {
      // Each call borrows a writer through UseWriterAsync; the local function captures the three
      // ids so it fits the callback's single-writer signature.
      await _pool.UseWriterAsync(MoveInTablesAsync);

      async Task MoveInTablesAsync(IServerStorage writer)
      {
        await writer.MediateMoveFileBetweenFasAsync(fileId, objectId, faToId);
      }
    }
  }
}
