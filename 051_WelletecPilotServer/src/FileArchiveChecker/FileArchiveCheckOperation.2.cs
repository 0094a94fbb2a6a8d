/*
 * Checks one database's file archives for consistency and logs each mismatch it finds.
 * StartWorkAsync loads every fileId → (objectId, faId) row for the configured archives into one
 * dictionary, filesMap. It then runs three passes over it in a fixed order: database rows against
 * the archive storage and the owning objects, files on disk against the rows, and objects against
 * the rows through the base class and ProcessObjectAsync. Each pass resets and updates the shared
 * Stage, CheckedCount, TotalCount and ErrorsCount progress fields. Every check can be stopped
 * through _cts, which leaves the operation in the Break state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    public class FileArchiveCheckOperation : FileArchiveOperationEnumeratorBase
    {
        /// <summary>
        /// When false, files on disk that have no database row are not reported.
        /// </summary>
        private readonly bool _validateUnlinkedFiles;
        /// <summary>
        /// Holds the archive list used by the passes; it is cast back to IFileArchiveAsync whenever
        /// files are opened or looked up.
        /// </summary>
        protected readonly IFileArchivesContainer _fileArchive;
        private readonly IServerStorageFactory _storageFactory;

        public FileArchiveCheckOperation(string databaseName,
            IDatabaseConnectionData connectionData, 
            IFileArchiveAsync fileArchive, 
            bool validateChecksum, 
            bool validateUnlinkedFiles,
            IFileArchiveOperationLogger logger,
            IServerStorageFactory storageFactory)
            : base(databaseName, connectionData, validateChecksum, logger)
        {
            _validateUnlinkedFiles = validateUnlinkedFiles;
            // The passed archive must implement IFileArchivesContainer as well as
            // IFileArchiveAsync, otherwise this field is null and the first pass fails on
            // Archives.
            _fileArchive = fileArchive as IFileArchivesContainer;
            _storageFactory = storageFactory;
            // The constructor itself starts the background work, so the check begins as soon as
            // the object exists and can be cancelled through the base's _cts token.
            Task.Factory.StartNew(CreateTaskAsync, _cts.Token);
        }

        /// <summary>
        /// Runs the three passes one after another on one reader. Only cancellation is caught here;
        /// any other exception still runs the finally block, so ResultFilePath is always set to the
        /// log file for this run.
        /// </summary>
        protected override async Task StartWorkAsync()
        {
            State = FileArchiveCheckOperationState.Running;
            ErrorsCount = CheckedCount = 0;
            Stage = "Starting...";

            //open separate session for no blocking
            try
            {
                // The pool and reader are disposed before the final state is set, so they are
                // released whether the passes finish or throw.
                using (var pool = _storageFactory.GetStoragePool(_connectionData))
                using (var reader = pool.Reader)
                {
                    var metadata = await reader.LoadMetadataAsync();

                    //load FaRecords filesMap
                    Stage = "Loading file archive entries from database";
                    // Rows from every archive are merged into one list, so a file is found no
                    // matter which archive its row belongs to.
                    var filesMapList = new List<(Guid fileId, Guid objectId, Guid faId)>();
                    foreach (var archive in _fileArchive.Archives)
                    {
                        IReadOnlyList<(Guid fileId, Guid objectId, Guid faId)> faRecords =
                            await reader.GetAllFilesArchiveEntriesAsync(archive.Id);
                        filesMapList.AddRange(faRecords);
                    }

                    // ToDictionary throws ArgumentException if the same fileId comes back twice,
                    // for example once from each of two archives.
                    Dictionary<Guid, (Guid objectId, Guid faId)> filesMap = filesMapList
                        .ToDictionary(x => x.fileId, x => (x.objectId, x.faId));

                    //check for file -> object mapping
                    await EnumerateOverMediatorTableAsync(filesMap, reader, metadata);

                    //check for file in tables
                    await EnumerateOverFileArchiveOnDiskAsync(filesMap, reader);

                    //objects check
                    await EnumerateOverDatabaseAsync(reader, metadata, filesMap);
                }

                //operation done
                TotalCount = 0;
                CheckedCount = 0;
                Stage = "Checking completed";
                State = FileArchiveCheckOperationState.Completed;
            }
            catch (OperationCanceledException)
            {
                TotalCount = 0;
                CheckedCount = 0;
                Stage = "Checking cancelled by user";
                State = FileArchiveCheckOperationState.Break;
            }
            finally
            {
                // Runs after success, cancellation or any other failure.
                ResultFilePath = _logger.GetLogFilePath(_databaseName, StartTime);
            }

        }

        /// <summary>
        /// Builds an archive id → name map used only for the messages of the on-disk pass. Add
        /// throws if the storage returns the same id twice.
        /// </summary>
        private async Task<Dictionary<Guid, string>> LoadFaInformationAsync(IServerStorageReader serverStorage)
        {
            var result = new Dictionary<Guid, string>();
            var faList = await serverStorage.GetFileArchivesAsync();
            foreach (var file in faList)
            {
                result.Add(file.Id, file.Name);
            }
            return result;
        }

        /// <summary>
        /// Called per object by the base's database pass and returns false when any live file of
        /// the object has a problem. For example, take an object with three files: one deleted
        /// (skipped), one with no row and an empty fallback lookup (NotFound), and one whose row
        /// names another object (TablesCrossReferenceInconsistency). That gives two log entries,
        /// ErrorsCount goes up by 2, and the result is false.
        /// </summary>
        protected override async Task<bool> ProcessObjectAsync(DObject obj, 
            DMetadata metadata, 
            IDictionary<Guid, (Guid objectId, Guid faId)> filesMap,
            IServerStorageReader reader)
        {
            // Deleted objects can not be checked
            if (obj.StateInfo.State == ObjectState.DeletedPermanently) 
                return true;

            bool hasErrors = false;

            // Parsing object - search files
            IEnumerable<INFile> files = obj.AllSnapshots().SelectMany(x => x.Files);
            // Files from every snapshot are checked, so a file shared by several snapshots is
            // checked and can be logged once per snapshot.
            foreach (var file in files)
            {
                if (file.IsDeleted)
                    continue;

                var state = FileState.Ok;

                //search (fileId => objectId, faId) in filesMap
                if (!FileIdExistInMediatorTable(file.Id, out var result, filesMap, reader))
                {
                    state = FileState.NotFound;
                }
                else
                {
                    var (objectId, faId) = result;
                    // A row that points to another object counts as a cross-reference error, and
                    // the checksum is not read in that case.
                    if (objectId != obj.Id)
                    {
                        state = FileState.TablesCrossReferenceInconsistency;
                    }
                    else if (_validateChecksum)
                    {
                        // Read file checksum from on-disk file
                        try
                        {
                            // The file is opened with admin access and hashed in full, so a
                            // checksum run reads every byte of every checked file.
                            using (Stream s = await ((IFileArchiveAsync)_fileArchive).OpenReadAsync(file.Id, AdminFileAccess.Instance))
                            {
                                var fileChecksum = FileHelper.ComputeMd5(s);
                                if (!Equals(file.Md5, fileChecksum))
                                {
                                    state = FileState.InvalidChecksum;
                                }
                            }
                        }
                        catch
                        {
                            // Any failure to open or hash the file is reported as
                            // UnableToOpenFile. A checksum mismatch is set inside the try and is
                            // not affected.
                            state = FileState.UnableToOpenFile;
                        }
                    }
                }

                if (state != FileState.Ok)
                {
                    // Error detected, write to log
                    var title = GetObjectTitle(obj, metadata);
                    _logger.Log(_databaseName, StartTime, state, obj.Id, title, obj.Created, file.Id, file.Name);
                    hasErrors = true;
                    ErrorsCount++;
                }
            }

            // Errors are counted for every file before returning, so one bad file does not hide
            // the others of the same object.
            return !hasErrors;
        }

        /// <summary>
        /// First pass: for each database row it checks, in this order, that the row's archive is
        /// configured, that the file exists in storage, that storage finds it in the same archive,
        /// that the object loads, and that the object lists the file. Only the first failing check
        /// is logged. TotalCount is known here, so progress runs from 0 to filesMap.Count.
        /// </summary>
        protected async Task EnumerateOverMediatorTableAsync(IDictionary<Guid, (Guid objectId, Guid faId)> filesMap, IServerStorageReader reader, DMetadata metadata)
        {
            // Enumerate over all DB fileId -> ObjectId records
            // and check if file is exists, fileId link is correct
            CheckedCount = 0;
            TotalCount = filesMap.Count;
            Stage = "Checking file -> object database references";

            foreach (var record in filesMap)
            {
                // CheckedCount is incremented before the cancellation check, so a cancelled run
                // counts the record it stopped on.
                CheckedCount++;
                _cts.Token.ThrowIfCancellationRequested();
                var state = FileState.Ok;

                // A row naming an archive that is not among the configured ones is reported
                // without touching storage.
                IWritableFileArchive fa = _fileArchive.Archives.FirstOrDefault(f => f.Id == record.Value.faId);
                if (fa == null)
                {
                    state = FileState.FileArchiveNotFoundByRefInMediatorTable;
                }
                else
                {
                    // ExistsAsync also returns the id of the archive where the file was found. A
                    // different id from the row means the file sits in another archive than the
                    // database says.
                    var (fileExistsInFileArchive, faId) = await ((IFileArchiveAsync)_fileArchive).ExistsAsync(record.Key);
                    if (!fileExistsInFileArchive)
                    {
                        state = FileState.FileFromMediatorTableIsNotFoundOnDisk;
                    }
                    else if (faId != record.Value.faId)
                    {
                        state = FileState.TablesCrossReferenceInconsistency; 
                    }
                }

                // The object is only loaded when the storage checks passed, so one row costs at
                // most one object load on success.
                if (state == FileState.Ok)
                {
                    DObject obj = await reader.LoadObjectAsync(record.Value.objectId);
                    if (obj == null)
                    {
                        state = FileState.ReferencedObjectIsMissesInMediator;
                    }
                    else if (obj.AllSnapshots().SelectMany(x => x.Files).FirstOrDefault(f => f.Id == record.Key) == null)
                    {
                        state = FileState.ReferencedObjectMissesMediatorFile;
                    }
                }

                //an error was detected - write to the result file
                if (state != FileState.Ok)
                {
                    // The object is loaded again for the log entry. When it is missing, the entry
                    // uses a placeholder title, DateTime.MinValue and an empty file name.
                    DObject obj = await reader.LoadObjectAsync(record.Value.objectId);
                    var objTitle = obj != null ? GetObjectTitle(obj, metadata) : "Nullable object with id";
                    var modified = obj?.Created ?? DateTime.MinValue;

                    var fileName = obj?.AllSnapshots().SelectMany(x => x.Files).FirstOrDefault(f => f.Id == record.Key)
                        ?.Name ?? string.Empty;

                    _logger.Log(_databaseName, StartTime, state, record.Value.objectId, objTitle, modified, record.Key, fileName);
                    HasErrors = true;
                    ErrorsCount++;
                }
            }
        }

        /// <summary>
        /// Second pass: walks every file actually stored in each configured archive and compares it
        /// with filesMap. TotalCount stays 0 because the number of stored files is not known in
        /// advance.
        /// </summary>
        protected async Task EnumerateOverFileArchiveOnDiskAsync(IDictionary<Guid, (Guid objectId, Guid faId)> filesMap, IServerStorageReader reader)
        {
            CheckedCount = 0;
            TotalCount = 0;
            Stage = "Checking file system entries";

            var faIdToName = await LoadFaInformationAsync(reader);

            foreach (var fa in _fileArchive.Archives)
            {
                // The whole listing of one archive is awaited before its files are checked.
                foreach (var filePath in await FaUtil.EnumerateFileArchiveAsync(fa))
                {
                    CheckedCount++;
                    string fileName = Path.GetFileName(filePath);

                    _cts.Token.ThrowIfCancellationRequested();
                    var state = FileState.Ok;

                    // A name that is not a GUID leaves fileId as the default Guid, so files with
                    // other names skip the checks below.
                    Guid.TryParse(fileName, out Guid fileId);

                    if (!fileId.IsEmpty())
                    {
                        // A file with no row is only reported when _validateUnlinkedFiles is set.
                        // For example, a file found in archive A whose row names archive B is
                        // reported as TablesCrossReferenceInconsistency.
                        if (!filesMap.ContainsKey(fileId) && _validateUnlinkedFiles)
                        {
                            state = FileState.MissedInFaTable;
                        }
                        else if (filesMap.ContainsKey(fileId) && filesMap[fileId].faId != fa.Id)
                        {
                            state = FileState.TablesCrossReferenceInconsistency;
                        }
                    }

                    if (state != FileState.Ok)
                    {
                        //an error was detected - write to the result file
                        string description = string.Empty;
                        if (state == FileState.MissedInFaTable)
                        {
                            // The archive name comes from LoadFaInformationAsync, so an archive
                            // that storage lists but GetFileArchivesAsync does not return makes
                            // this lookup throw.
                            description = $"Can not find a file archive record for the existing file [{fileName}] in FA [{faIdToName[fa.Id]}]";
                        }
                        else if (state == FileState.TablesCrossReferenceInconsistency)
                        {
                            description = $"File {fileName} is located in the improper FA {faIdToName[fa.Id]} (from mediator)";
                        }
                        _logger.Log(_databaseName, StartTime, state, description);
                        HasErrors = true;
                        ErrorsCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a log title such as "&lt;object title&gt;, type: &lt;type name&gt;" from the type
        /// cached for the metadata.
        /// </summary>
        private static string GetObjectTitle(DObject obj, DMetadata metadata)
        {
            INType type = TypesCache.GetTypeCache(metadata).ById(obj.TypeId);
            return $"{obj.GetTitle(type)}, type: <{type.Name}>";
        }

        /// <summary>
        /// Looks the file up in filesMap first and only queries the database per file when it is
        /// not there. A fallback result whose objectId and faId are both the default Guid counts as
        /// not found.
        /// </summary>
        private bool FileIdExistInMediatorTable(Guid fileId, out (Guid objectId, Guid faId) result, IDictionary<Guid, (Guid objectId, Guid faId)> filesMap, IServerStorageReader reader)
        {
            if (!filesMap.TryGetValue(fileId, out result))
            {
                // The lookup blocks the calling thread until the query finishes.
                result = reader.GetFaInfoByFileAsync(fileId).GetAwaiter().GetResult();
                if (result.objectId == default && result.faId == default)
                    return false;
            }
            return true;
        }
    }
}
