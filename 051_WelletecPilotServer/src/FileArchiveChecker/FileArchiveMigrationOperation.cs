/*
 * Serves as the abstract base for moving matching files from one archive to another. The
 * constructor resolves the source and target archives through IFileArchiveManagement and picks a
 * copy strategy for the pair, and it throws if either step is impossible. For each matching
 * record, the file is copied, its table entry is switched to the target through the subclass's
 * MoveFileInFaTablesAsync, and it is deleted from the source. Each outcome is written to the
 * operation logger.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.FileArchiveChecker.FileArchiveCopyStrategy;
using log4net;
using System;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
  public abstract class FileArchiveMigrationOperation : FileArchiveMigrationOperationBase
  {
    protected readonly Guid _idFrom;
    protected readonly Guid _idTo;
    protected readonly IFileArchiveAsync _fromArchive;
    protected readonly IFileArchiveAsync _toArchive;
    protected readonly IArchiveCopyStrategy? _copyStrategy;

    protected FileArchiveMigrationOperation(string databaseName,
        IDatabaseConnectionData connectionData,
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
        : base(databaseName, connectionData, from, to, extMask, parentObjectId, logger, serverStorageFactory, faFrom)
    {
      // The management interface is needed to look up both archives by id.
      if (fileArchive is not IFileArchiveManagement manager)
        throw new ArgumentOutOfRangeException(nameof(fileArchive), "file archive must be of type IFileArchiveManagement");

      _all = all;
      _actual = actual;
      _idFrom = faFrom;
      _idTo = idTo;
      _fromArchive = manager.Get(faFrom);
      _toArchive = manager.Get(idTo);
      // The strategy depends on the pair of archive types; null means no strategy copies between
      // them.
      _copyStrategy = ArchiveCopyStrategyRegistry.GetStrategy(_fromArchive, _toArchive);
      if (_copyStrategy == null)
        throw new ArgumentOutOfRangeException(nameof(faFrom), "Unsupported archive combination for copying");
    }

    protected override async Task ProcessFARecordAsync(Guid fileId, Guid faId, DObject obj, INFile file, DMetadata metadata)
    {
      CheckedCount++;
      // Traced: with _all true, a record whose object has no such file still matches and skips the
      // date and extension checks. With _all false, a null file is rejected.
      if (CheckParentId(obj) && (file != null || _all) && (file == null || CheckDate(file) && CheckExtension(file)))
      {
        MatchedCount++;
        FileState state;
        try
        {
          if (file == null)
          {
            LogManager.GetLogger(typeof(FileArchiveMigrationOperationStorageBased)).Error($"Object {obj.Id} doesn't have file");
            // The table entry is moved even without a file, so the record points at the target
            // archive.
            await MoveFileInFaTablesAsync(fileId, obj.Id, _idTo);
          }
          else if (await CopyFileAsync(file.Id, _fromArchive, _toArchive))
          {
            await MoveFileInFaTablesAsync(file.Id, obj.Id, _idTo);
            await _fromArchive.DeleteFileFromArchiveAsync(file.Id);
            TotalSize += file.Size;
          }
          else
            throw new InvalidOperationException($"File {file.Id} was not copied to FileArchive {_toArchive.Id}");
          state = FileState.Ok;
        }
        catch (Exception e)
        {
          // A failure in the copy, the tables or deletion is logged, and the run goes on with the
          // next record.
          HasErrors = true;
          state = FileState.CopyFailure;
          LogManager.GetLogger(typeof(FileArchiveMigrationOperationStorageBased)).Error($"File {fileId} moving failure while tables data interchange or deletion: {e.Message}");
        }

        // The title lookup runs for both outcomes, so every matched record gets one log line.
        var typesCache = TypesCache.GetTypeCache(metadata);
        var type = typesCache.ById(obj.TypeId);
        var title = obj.GetTitle(type);
        _logger.Log(_databaseName, StartTime, state, obj.Id, title, obj.Created, fileId,
            file?.Name ?? "empty file");
      }
    }

    protected async Task<bool> CopyFileAsync(Guid fileId, IFileArchiveAsync faFrom, IFileArchiveAsync faTo)
    {
      // A file missing from the source returns true, so the caller still switches the tables and
      // attempts deletion.
      var (isExist, _) = await faFrom.ExistsAsync(fileId);
      if (!isExist)
      {
        LogManager.GetLogger(typeof(FileArchiveMigrationOperationStorageBased)).Error($"This file was not found {fileId} on FileArchive {faFrom.Id}");
        return true;
      }

      try
      {
        // Any exception from the strategy becomes false, which the caller turns into CopyFailure.
        await _copyStrategy.CopyAsync(fileId, faFrom, faTo);
        return true;
      }
      catch (Exception e)
      {
        LogManager.GetLogger(typeof(FileArchiveMigrationOperationStorageBased)).Error($"File {fileId} copying failure while migrating archives: {e.Message}");
        return false;
      }
    }

    /// <summary>
    /// Subclasses decide where the storage writer used to update the archive tables comes from.
    /// </summary>
    protected abstract Task MoveFileInFaTablesAsync(Guid fileId, Guid objectId, Guid faToId);
  }
}
