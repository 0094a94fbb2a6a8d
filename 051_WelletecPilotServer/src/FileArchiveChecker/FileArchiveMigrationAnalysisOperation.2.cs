/*
 * Counts how many file records of one source archive pass the migration filters, and their total
 * size, without changing anything. Each record goes through the nested checks in
 * ProcessFARecordAsync, which set a flag for every filter stage that at least one file got
 * through. After the base walk ends, PrepareDiagnosticInfoMessage turns those flags into the first
 * stage that rejected everything.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    /// <summary>not modifies anything</summary>
    public class FileArchiveMigrationAnalysisOperation : FileArchiveMigrationOperationBase
    {
        private bool _isAnySnapshotVerionmatched;
        private bool _anyDateRangedMatched;
        private bool _anyextensionMatched;
        private readonly Guid _faFromId;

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
            IServerStorageFactory serverStorageFactory) :
            base(databaseName, connectionData, from, to, extMask, parentObjectId, logger,
                serverStorageFactory, faFrom)
        {
            _all = all;
            _actual = actual;
            _faFromId = faFrom;
            Task.Factory.StartNew(CreateTaskAsync, _cts.Token);
        }

        protected override async Task StartWorkAsync()
        {
            // Flags are reset at the start of each run so a repeated start does not carry over
            // matches.
            _isAnySnapshotVerionmatched = _anyDateRangedMatched = _anyextensionMatched = false;
            await base.StartWorkAsync();
            MismatchDiagnostics = PrepareDiagnosticInfoMessage();
        }

        protected override Task ProcessFARecordAsync(Guid fileId, Guid faId, DObject obj, INFile file, DMetadata a)
        {
            CheckedCount++;
            // Deleted files and files missing from the chosen snapshots never count here, unlike
            // the migration, which with 'all' also moves records that have no file.
            if (CheckParentId(obj) && file != null && file.IsDeleted == false && faId == _faFromId)
            {
                _isAnySnapshotVerionmatched = true;
                if (CheckDate(file))
                {
                    _anyDateRangedMatched = true;
                    if (CheckExtension(file))
                    {
                        _anyextensionMatched = true;
                        MatchedCount++;
                        TotalSize += file.Size;
                    }
                }
            }
            return Task.CompletedTask;
        }

        private FileArchiveMigrationDiagnostics PrepareDiagnosticInfoMessage()
        {
            // The order mirrors the nesting of the checks: e.g. files that pass the parent and
            // date checks but none with a wanted extension give NoMatchingFilesByExt.
            if (!_isAnySnapshotVerionmatched)
            {
                return FileArchiveMigrationDiagnostics.NoMatchingFiles;
            }
            if (!_anyDateRangedMatched)
            {
                return FileArchiveMigrationDiagnostics.NoMatchingFilesByDateRange;
            }
            if (!_anyextensionMatched)
            {
                return FileArchiveMigrationDiagnostics.NoMatchingFilesByExt;
            }
            return FileArchiveMigrationDiagnostics.NoProblem;
        }
    }
}
