/*
 * Performs a dry run of a migration: it counts the source-archive records that pass the filters
 * and sums their sizes without copying anything. The base class enumerates the records, and
 * ProcessFARecordAsync sets three flags, each one only after the filter before it has passed.
 * After the enumeration, PrepareDiagnosticInfoMessage reports the first stage that no record got
 * past.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.FileArchives;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
  public class FileArchiveMigrationAnalysisOperation : FileArchiveMigrationOperationBase, IFileArchiveMigrationOperation
  {
    private readonly Guid _faFromId;
    private bool _isAnySnapshotVerionmatched;
    private bool _anyDateRangedMatched;
    private bool _anyextensionMatched;

    public FileArchiveMigrationAnalysisOperation(string databaseName,
        IDatabaseConnectionData connectionData,
        Guid faFrom,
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
      _all = all;
      _actual = actual;
      _faFromId = faFrom;
      // The analysis starts running as soon as it is constructed, after _all and _actual are set.
      _ = Task.Factory.StartNew(CreateTaskAsync, _cts.Token);
    }

    protected override async Task StartWorkAsync()
    {
      // The flags are reset at the start of each run, so a repeated run does not inherit matches
      // from an earlier one.
      _isAnySnapshotVerionmatched = _anyDateRangedMatched = _anyextensionMatched = false;
      await base.StartWorkAsync();
      MismatchDiagnostics = PrepareDiagnosticInfoMessage();
    }

    protected override Task ProcessFARecordAsync(Guid fileId, Guid faId, DObject obj, INFile file, DMetadata a)
    {
      CheckedCount++;

      // The property pattern also rejects a null file, which occurs when the object has no file
      // with this id in the chosen snapshots.
      if (CheckParentId(obj)
          && file is { IsDeleted: false }
          && faId == _faFromId)
      {
        _isAnySnapshotVerionmatched = true;
        if (CheckDate(file))
        {
          _anyDateRangedMatched = true;
          if (CheckExtension(file))
          {
            _anyextensionMatched = true;
            MatchedCount++;
            // Sizes are summed only for records that pass all three stages.
            TotalSize += file.Size;
          }
        }
      }

      return Task.CompletedTask;
    }

    private FileArchiveMigrationDiagnostics PrepareDiagnosticInfoMessage()
    {
      // For example, if some files pass the date check but none pass the extension check, the
      // result is FileExtensionMismatch.
      if (!_isAnySnapshotVerionmatched)
        return FileArchiveMigrationDiagnostics.VersionMismatch;
      if (!_anyDateRangedMatched)
        return FileArchiveMigrationDiagnostics.DateIntervalMismatch;
      if (!_anyextensionMatched)
        return FileArchiveMigrationDiagnostics.FileExtensionMismatch;
      return FileArchiveMigrationDiagnostics.NoDiag;
    }
  }
}
