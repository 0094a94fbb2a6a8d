/*
 * Moves files and their database records from one archive to another. Subclasses decide how the
 * record is rewritten through MoveFileInFaTablesAsync. The constructor resolves both archives by
 * id and picks a copy strategy for the pair. For each record that the base walk supplies,
 * ProcessFARecordAsync applies the filters, copies the file, moves its record, deletes the source
 * copy and writes one log row with the outcome.
 */
using System;
using System.Threading.Tasks;
using log4net;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.FileArchiveChecker.FileArchiveCopyStrategy;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    public abstract class FileArchiveMigrationOperation : FileArchiveMigrationOperationBase, IFileArchiveMigrationOperation
    {
        protected readonly Guid _idFrom;
        protected readonly Guid _idTo;
        
        protected readonly IFileArchiveAsync _fromArchive;
        protected readonly IFileArchiveAsync _toArchive;
        protected readonly IArchiveCopyStrategy _copyStrategy;

        /// <summary>
        /// Points the database record of a file at the target archive; each subclass chooses which
        /// storage writer does it.
        /// </summary>
        protected abstract Task MoveFileInFaTablesAsync(Guid fileId, Guid objectId, Guid faToId);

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
            IServerStorageFactory serverStorageFactory) : base(databaseName, connectionData, from, to, extMask, parentObjectId, logger, 
            serverStorageFactory, faFrom)
        {
            // Archives are looked up by id through the management interface, so other archive
            // types are refused.
            if (!(fileArchive is IFileArchiveManagement archiveManagement))
            {
                throw new ArgumentOutOfRangeException(nameof(fileArchive), "file archive must be of type IFileArchiveManagement");
            }

            _all = all;
            _actual = actual;
            _idFrom = faFrom;
            _idTo = idTo;
            var fromArchive = archiveManagement.Get(faFrom); 
            var toArchive = archiveManagement.Get(idTo);
            _fromArchive = fromArchive;
            _toArchive = toArchive;
            // The strategy depends on the kind of both archives; an unsupported pair is rejected
            // here, before any work starts, rather than once per file.
            _copyStrategy = ArchiveCopyStrategyRegistry.GetStrategy(_fromArchive, _toArchive);
            if (_copyStrategy == null)
            {
                throw new ArgumentOutOfRangeException(nameof(faFrom), "Unsupported archive combination for copying");
            }
        }
        
        protected override async Task ProcessFARecordAsync(Guid fileId, Guid faId, DObject obj, INFile file, DMetadata metadata)
        {
            CheckedCount++;
            if (CheckParentId(obj))
            {
                // A record whose file is not in the chosen snapshots arrives with file null; it is
                // only handled when all snapshots were requested, and then the date and extension
                // checks are skipped.
                if (file != null || _all)
                {
                    if (file == null || (CheckDate(file) && CheckExtension(file)))
                    {
                        MatchedCount++;
                        
                        FileState state;
                        try
                        {
                            if (file == null)
                            {
                                // Файл отсутствует в объекте.
                                LogManager.GetLogger(typeof(FileArchiveMigrationOperationStorageBased)).Error($"Object {obj.Id} doesn't have file");
                                // With no file to copy, only the record is pointed at the target
                                // archive.
                                await MoveFileInFaTablesAsync(fileId, obj.Id, _idTo);
                            }
                            else
                            {
                                // If the copy fails, the record and the source file stay as they
                                // are, so nothing is lost. The record is logged as a copy failure,
                                // and HasErrors is set.
                                var success = await CopyFileAsync(file.Id, _fromArchive, _toArchive);
                                if (success)
                                {
                                    // The order is copy, move record, delete source: if the record
                                    // move or the delete throws, the new copy already exists in
                                    // the target archive and the record is logged as CopyFailure.
                                    await MoveFileInFaTablesAsync(file.Id, obj.Id, _idTo);
                                    await _fromArchive.DeleteFileFromArchiveAsync(file.Id);
                                    // Only files that went through the copy path add to TotalSize;
                                    // records without a file add nothing.
                                    TotalSize += file.Size;
                                }
                                else
                                {
                                    throw new InvalidOperationException($"File {file.Id} was not copied to FileArchive {_toArchive.Id}");
                                }
                            }
                            state = FileState.Ok;
                        }
                        catch (Exception e)
                        {
                            HasErrors = true;
                            state = FileState.CopyFailure;
                            LogManager.GetLogger(typeof(FileArchiveMigrationOperationStorageBased)).Error($"File {fileId} moving failure while tables data interchange or deletion: {e.Message}");
                        }

                        // The log row needs the object's title, built from its type in the
                        // metadata, and is written for both successful and failed records.
                        var typeCache = TypesCache.GetTypeCache(metadata);
                        var type = typeCache.ById(obj.TypeId);
                        var title = obj.GetTitle(type);
                        _logger.Log(_databaseName,StartTime, state, obj.Id, title, obj.Created, fileId, file?.Name ?? "empty file");
                    }
                }
            }
        }

        protected async Task<bool> CopyFileAsync(Guid fileId, IFileArchiveAsync faFrom, IFileArchiveAsync faTo)
        {
            // Item1 of the result tells whether the file is present in the source archive.
            var exists = await faFrom.ExistsAsync(fileId);
            if (!exists.Item1)
            {
                LogManager.GetLogger(typeof(FileArchiveMigrationOperationStorageBased)).Error($"This file was not found {fileId} on FileArchive {faFrom.Id}");
                // A missing source file is logged but reported as success, so ProcessFARecordAsync
                // still moves the record and calls the delete.
                return true;
            }

            try
            {
                await _copyStrategy.CopyAsync(fileId, faFrom, faTo);
                return true;
            }
            catch (Exception e)
            {
                LogManager.GetLogger(typeof(FileArchiveMigrationOperationStorageBased))
                    .Error($"File {fileId} copying failure while migrating archives: {e.Message}");
            }

            // Copy exceptions are logged and turned into false; the caller then throws so the
            // record is logged as a failure.
            return false;
        }
    }
}
