/*
 * Provides the shared engine for analysis and migration. It reads every database entry of the
 * source archive and loads each referenced object. Then it finds the file with the entry's id
 * among the snapshots chosen by _all and _actual, and hands the result to ProcessFARecordAsync. It
 * also supplies the filters: date range, parent context and extension masks. StartWorkAsync resets
 * the counters, ends in Completed or Break on cancellation, and always sets ResultFilePath.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.FileArchives;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server.FileArchiveChecker;

public abstract class FileArchiveMigrationOperationBase : FileArchiveOperationBase, IFileArchiveMigrationOperation
{
  /// <summary>
  /// When the list is empty, every extension matches.
  /// </summary>
  protected List<string> _masks = [];
  protected const char cExtDelimiter = ';';
  private readonly IServerStorageFactory _storageFactory;
  private readonly Guid _faFrom;

  /// <summary>
  /// These two are set by the derived constructors, not by this one.
  /// </summary>
  protected bool _all;
  protected bool _actual;
  protected DateTime _fromDate;
  private readonly Guid _parentObjectId;
  protected DateTime _toDate;

  protected FileArchiveMigrationOperationBase(string dbName,
      IDatabaseConnectionData connectionData,
      DateTime from,
      DateTime to,
      string extMask,
      Guid parentObjectId,
      IFileArchiveOperationLogger logger,
      IServerStorageFactory storageFactory,
      Guid faFrom)
      : base(dbName, connectionData, logger)
  {
    _storageFactory = storageFactory;
    _faFrom = faFrom;
    _fromDate = from;
    _parentObjectId = parentObjectId;
    // The end date is moved to 23:59 of the same day, and seconds are kept: to = 10:30:15 gives
    // 23:59:15.
    _toDate = to.AddHours(23 - to.Hour).AddMinutes(59 - to.Minute);
    // A null mask is treated as empty, which leaves _masks empty and disables the extension
    // filter.
    PrepareMasks(extMask ?? string.Empty);
  }

  private void PrepareMasks(string extMask)
  {
    // Example: "pdf; .docx;;" splits and trims to the masks "pdf" and ".docx", and blank pieces
    // are dropped.
    var masks = extMask.Split(cExtDelimiter);
    foreach (var mask in masks)
    {
      var m = mask.Trim();
      if (m.Length > 0)
        _masks.Add(m);
    }
  }

  protected override async Task StartWorkAsync()
  {
    MatchedCount = TotalSize = CheckedCount = 0;
    State = FileArchiveCheckOperationState.Running;
    try
    {
      using (var pool = _storageFactory.GetStoragePool(_connectionData))
      using (var storageReader = pool.Reader)
      {
        var metadata = await storageReader.LoadMetadataAsync();
        var allMediatorData = await storageReader.GetAllFilesArchiveEntriesAsync(_faFrom);
        // TotalCount is the number of database entries for the source archive, not the number of
        // files on disk.
        TotalCount = allMediatorData.Count;

        await EnumerateOverDatabaseAsync(storageReader, metadata, allMediatorData);
        // Exceptions other than cancellation leave the state as Running and propagate, but the
        // finally still sets ResultFilePath.
        State = FileArchiveCheckOperationState.Completed;
      }
    }
    catch (OperationCanceledException)
    {
      State = FileArchiveCheckOperationState.Break;
    }
    finally
    {
      ResultFilePath = _logger.GetLogFilePath(_databaseName, StartTime);
    }
  }

  protected virtual async Task EnumerateOverDatabaseAsync(IServerStorageReader reader, DMetadata metadata,
      IReadOnlyList<(Guid fileId, Guid objectId, Guid faId)> mediatorData)
  {
    foreach (var record in mediatorData)
    {
      // Checked per record. The exception becomes the Break state in StartWorkAsync.
      _cts.Token.ThrowIfCancellationRequested();
      var obj = await reader.LoadObjectAsync(record.objectId);
      // A missing object is skipped before ProcessFARecordAsync, so it does not add to
      // CheckedCount.
      if (obj == null)
        continue;

      // This is null when no chosen snapshot holds the file; each subclass decides what a null
      // means.
      var file = FilterSnapshots(obj).SelectMany(x => x.Files).FirstOrDefault(f => f.Id == record.fileId);

      await ProcessFARecordAsync(record.fileId, record.faId, obj, file, metadata);
    }
  }

  protected IEnumerable<INFilesSnapshot> FilterSnapshots(DObject o)
  {
    // _all takes priority over _actual; when neither is set, only previous snapshots are searched.
    return
        _all
            ? o.AllSnapshots()
            : _actual
                ? new List<INFilesSnapshot> { o.ActualFileSnapshot }
                : o.PreviousFileSnapshots.Cast<INFilesSnapshot>();
  }

  abstract protected Task ProcessFARecordAsync(Guid fileId, Guid faId, DObject dObject, INFile file, DMetadata metadata);
  protected bool CheckDate(INFile file) => file.Created >= _fromDate && file.Created <= _toDate;
  /// <summary>
  /// Guid.Empty turns the parent filter off.
  /// </summary>
  protected bool CheckParentId(INObject obj) => _parentObjectId == Guid.Empty || obj.Context.Contains(_parentObjectId);
  protected bool CheckExtension(INFile file) => IsExtensionMatched(file.Name);

  private bool IsExtensionMatched(string fileName)
  {
    // The match is on the name's ending without case, so mask "df" matches "a.pdf"; no dot is
    // required.
    return _masks.Count == 0 || _masks.Any(mask =>
        fileName.EndsWith(mask, StringComparison.InvariantCultureIgnoreCase));
  }

  public long TotalSize { get; set; }
  public long MatchedCount { get; set; }
}
