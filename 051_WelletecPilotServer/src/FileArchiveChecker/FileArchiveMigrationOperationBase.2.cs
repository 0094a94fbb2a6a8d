/*
 * Holds the filters and the database walk shared by the migration and its analysis. StartWorkAsync
 * loads the metadata and every file record of the source archive. EnumerateOverDatabaseAsync then
 * loads each record's object, finds the file in the snapshots chosen by the all and actual flags,
 * and passes it to the subclass's ProcessFARecordAsync. The Check methods give subclasses the
 * parent, date and extension filters. A cancelled run ends in the Stopped state, and the log file
 * path is set however the run ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using log4net;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    public abstract class FileArchiveMigrationOperationBase : FileArchiveOperationBase
    {
        protected const char cExtDelimiter = ';';
        /// <summary>
        /// Extension suffixes parsed from the semicolon-separated mask; an empty list lets every
        /// extension pass.
        /// </summary>
        protected readonly List<string> _masks = new List<string>();
        private readonly IServerStorageFactory _storageFactory;
        private readonly Guid _faFrom;

        protected bool _all;
        protected bool _actual;
        protected DateTime _fromDate;
        private readonly Guid _parentObjectId;
        protected DateTime _toDate;

        public long TotalSize { get; set; }

        public long MatchedCount { get; set; }

        protected FileArchiveMigrationOperationBase(string dbName, 
            IDatabaseConnectionData connectionData,
            DateTime from,
            DateTime to,
            string extMask,
            Guid parentObjectId,
            IFileArchiveOperationLogger logger,
            IServerStorageFactory storageFactory,
            Guid faFrom) : base(dbName, connectionData, logger)
        {
            _storageFactory = storageFactory;
            _faFrom = faFrom;

            _fromDate = from;
            _parentObjectId = parentObjectId;
            // Moves the end bound to 23:59 of the same day so the whole last day is included; e.g.
            // 10:15:30 becomes 23:59:30, with seconds and milliseconds kept.
            _toDate = to.AddHours(23 - to.Hour).AddMinutes(59-to.Minute);
            PrepareMasks(extMask ?? string.Empty);
        }

        private void PrepareMasks(string extMask)
        {
            // e.g. ' .pdf; .DOCX;;' gives '.pdf' and '.DOCX'; blank pieces are dropped, so a null
            // or blank mask means no extension filter.
            var tokens = extMask.Split(cExtDelimiter);
            foreach (var token in tokens)
            {
                var trimmed = token.Trim();
                if (trimmed.Length > 0)
                {
                    _masks.Add(trimmed);
                }
            }
        }

        protected override async Task StartWorkAsync()
        {
            // Counters are reset so the properties describe only the current run.
            MatchedCount = TotalSize = CheckedCount = 0;
            State = FileArchiveCheckOperationState.InProgress;
            try
            {
                using (var pool = _storageFactory.GetStoragePool(_connectionData))
                using (var storageReader = pool.Reader)
                {
                    var metadata = await storageReader.LoadMetadataAsync();
                    var data = await storageReader.GetAllFilesArchiveEntriesAsync(_faFrom);
                    // TotalCount counts the records of the source archive; subclasses raise
                    // CheckedCount once per record whose object loads.
                    TotalCount = data.Count;
                    await EnumerateOverDatabaseAsync(
                        storageReader, 
                        metadata, 
                        data);
                    State = FileArchiveCheckOperationState.Ready;
                }               
            }
            catch (OperationCanceledException)
            {
                State = FileArchiveCheckOperationState.Stopped;
            }
            finally
            {
                ResultFilePath = _logger.GetLogFilePath(_databaseName, StartTime);
            }
        }

        protected virtual async Task EnumerateOverDatabaseAsync(IServerStorageReader reader,
            DMetadata metadata,
            IReadOnlyList<(Guid fileId, Guid objectId, Guid faId)> mediatorData)
        {
            foreach (var record in mediatorData)
            {
                _cts.Token.ThrowIfCancellationRequested();
                var obj = await reader.LoadObjectAsync(record.objectId);
                // Records whose object does not load are skipped without calling the subclass, so
                // CheckedCount may end below TotalCount.
                if (obj != null)
                {
                    // FirstOrDefault leaves file null when the id is not in the selected
                    // snapshots; subclasses treat that as a record without a file.
                    var file = FilterSnapshots(obj)
                        .SelectMany(x => x.Files)
                        .FirstOrDefault(f => f.Id == record.fileId);

                    await ProcessFARecordAsync(record.fileId, record.faId, obj, file, metadata);
                }
            }
        }

        protected abstract Task ProcessFARecordAsync(Guid fileId, Guid faId, DObject dObject, INFile file, DMetadata metadata);

        protected IEnumerable<INFilesSnapshot> FilterSnapshots(DObject o)
        {
            // With all set, actual is ignored; otherwise actual picks only the current snapshot,
            // and its absence picks only earlier ones.
            if (!_all)
            {
                if (!_actual)
                {
                    return o.PreviousFileSnapshots.Cast<INFilesSnapshot>();
                }

                var versions = new List<INFilesSnapshot> { o.ActualFileSnapshot };
                return versions;
            }
            return o.AllSnapshots();
        }

        protected bool CheckDate(INFile file)
        {
            return file.Created >= _fromDate && file.Created <= _toDate;
        }

        protected bool CheckParentId(INObject obj)
        {
            // Guid.Empty disables the filter; otherwise the object's Context must contain the
            // parent id.
            return _parentObjectId == Guid.Empty || obj.Context.Contains(_parentObjectId);
        }

        protected bool CheckExtension(INFile file)
        {
            return IsExtensionMatched(file.Name);
        }

        private bool IsExtensionMatched(string fileName)
        {
            // Matching is a case-insensitive suffix test on the name, so a mask of 'pdf' matches
            // 'a.PDF'.
            return _masks.Count == 0 || _masks.Any(mask => fileName.EndsWith(mask, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
