/*
 * Implements the migration variant that updates archive tables through an IServerStorage writer
 * passed in at construction. MoveFileAsync can also move a single file outside the enumeration,
 * borrowing a writer from a pool for the table update.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.FileArchives;
using log4net;
using System;
using System.Threading.Tasks;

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
        IServerStorageFactory serverStorageFactory)
        : base(databaseName, connectionData, fileArchive, faFrom, idTo, from, to, all, actual, extMask, parentObjectId, logger, serverStorageFactory)
    {
      _writer = writer;
      // Work starts only after _writer is assigned, since MoveFileInFaTablesAsync uses it.
      _ = Task.Factory.StartNew(CreateTaskAsync, _cts.Token);
    }

    protected override async Task MoveFileInFaTablesAsync(Guid fileId, Guid objectId, Guid faToId)
    {
      await _writer.MediateMoveFileBetweenFasAsync(fileId, objectId, faToId);
    }

    public async Task MoveFileAsync(Guid fileId, Guid objectId, Guid idFaTo, IFileArchiveAsync faFrom, IFileArchiveAsync faTo, IServerStoragePool serverStorage)
    {
      // When the copy returns false, nothing else happens and no error is reported to the caller.
      if (await CopyFileAsync(fileId, faFrom, faTo))
      {
        await serverStorage.UseWriterAsync(MoveInTablesAsync);
        // The source is deleted only after the tables point to the target archive.
        await faFrom.DeleteFileFromArchiveAsync(fileId);

        async Task MoveInTablesAsync(IServerStorage writer)
        {
          await writer.MediateMoveFileBetweenFasAsync(fileId, objectId, idFaTo);
        }
      }
    }
  }
}
