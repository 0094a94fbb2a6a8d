/*
 * Checks a database's file archives for consistency in three passes. The first compares database
 * file records against the archives on disk and their owning objects. The second compares files
 * found on disk against those records. In the third, ProcessObjectAsync checks each object's files
 * against the records and, optionally, their MD5 checksums. StartWorkAsync loads the record map
 * once from a reader connection and hands it to every pass, so they all compare against the same
 * snapshot. Each problem is logged with a FileState code and counted in ErrorsCount, Stage,
 * CheckedCount and TotalCount report progress, and cancellation through the shared token ends the
 * run as Cancelled.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    public class FileArchiveCheckOperation : FileArchiveOperationEnumeratorBase
    {
        /// <summary>
        /// When false, files on disk with no database record are not reported; files found in the
        /// wrong archive are reported either way.
        /// </summary>
        private readonly bool _validateUnlinkedFiles;
        /// <summary>
        /// The archive passed to the constructor, viewed as a container of archives; the same
        /// object is cast back to IFileArchiveAsync to open files and check their existence.
        /// </summary>
        protected readonly IFileArchivesContainer _fileArchive;
        private readonly IServerStorageFactory _storageFactory;

        public FileArchiveCheckOperation(
            string databaseName,
            IDatabaseConnectionData connectionData,
            IFileArchiveAsync fileArchive,
            bool validateChecksum,
            bool validateUnlinkedFiles,
            IFileArchiveOperationLogger logger,
            IServerStorageFactory storageFactory)
            : base(databaseName, connectionData, validateChecksum, logger)
        {
            _validateUnlinkedFiles = validateUnlinkedFiles;
            _fileArchive = fileArchive as IFileArchivesContainer;
            _storageFactory = storageFactory;
            // Queues the base class's CreateTaskAsync as soon as the object is built, so
            // construction alone starts the check; the token lets an early cancellation keep it
            // from starting.
            Task.Factory.StartNew(CreateTaskAsync, _cts.Token);
        }

        protected override async Task StartWorkAsync()
        {
            State = FileArchiveCheckOperationState.InProgress;
            ErrorsCount = CheckedCount = 0;
            Stage = "Starting...";

            try
            {
                using (var pool = _storageFactory.GetStoragePool(_connectionData))
                // do not cache connection to database in order to do not block it storage (reader is a case)
                using (var serverStorage = pool.Reader)
                {
                    // Metadata is needed to resolve type names for log titles.
                    var metadata = await serverStorage.LoadMetadataAsync();

                    Stage = "Loading file archive entries from database";
                    // Records are gathered only for the configured archives in
                    // _fileArchive.Archives.
                    var filesMapList = new List<(Guid FileId, Guid ObjectId, Guid ArchiveId)>();
                    foreach (var fileArchive in _fileArchive.Archives)
                    {
                        filesMapList.AddRange(await serverStorage.GetAllFilesArchiveEntriesAsync(fileArchive.Id));
                    }
                    // Keyed by file id, with (object id, archive id) as the value; a file id
                    // listed twice makes ToDictionary throw, and that exception leaves the run in
                    // neither the Completed nor the Cancelled state.
                    var filesMap = filesMapList.ToDictionary(x => x.FileId, x => (x.ObjectId, x.ArchiveId));

                    // The passes run in this order, and the first two reset CheckedCount and
                    // TotalCount for their own stage.
                    await EnumerateOverMediatorTableAsync(filesMap, serverStorage, metadata);
                    await EnumerateOverFileArchiveOnDiskAsync(filesMap, serverStorage);
                    await EnumerateOverDatabaseAsync(serverStorage, metadata, filesMap);
                }

                // Counters are zeroed so a finished run shows no pending progress.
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
                State = FileArchiveCheckOperationState.Cancelled;
            }
            finally
            {
                // Runs after success, cancellation or any other exception, so the log path is set
                // once work has started.
                ResultFilePath = _logger.GetLogFilePath(_databaseName, StartTime);
            }
        }

        /// <summary>
        /// Maps each archive id to its ArchivePath for log titles; Add throws if the database
        /// returns one id twice.
        /// </summary>
        private async Task<Dictionary<Guid, string>> LoadFaInformationAsync(IServerStorageReader serverStorage)
        {
            var result = new Dictionary<Guid, string>();
            foreach (var faInfo in await serverStorage.GetFileArchivesAsync()) result.Add(faInfo.Id, faInfo.ArchivePath);
            return result;
        }

        /// <summary>
        /// Returns false when any live file of the object is logged as an error; deleted objects
        /// are skipped and count as passing.
        /// </summary>
        protected override async Task<bool> ProcessObjectAsync(DObject obj, DMetadata metadata,
            IDictionary<Guid, (Guid, Guid)> filesMap, IServerStorageReader reader)
        {
            if (obj.StateInfo.State == ObjectState.Deleted)
                return true;

            var hasErrors = false;
            // Files from every snapshot are checked, so a file kept in several snapshots is
            // checked, and can be logged, once per snapshot.
            var files = obj.AllSnapshots().SelectMany(x => x.Files);
            foreach (var file in files)
            {
                if (file.IsDeleted)
                {
                    // deleted nv_files don't have a file acounting record. So skip it.
                    continue;
                }

                var state = FileState.Ok;

                (Guid, Guid) fileInfo;
                // Ids missing from the preloaded map are looked up one by one; an all-empty pair
                // from the reader means the database has no record for the file.
                if (!filesMap.TryGetValue(file.Id, out fileInfo))
                {
                    fileInfo = await reader.GetFaInfoByFileAsync(file.Id);
                    if (fileInfo.Item1 == Guid.Empty && fileInfo.Item2 == Guid.Empty)
                    {
                        state = FileState.NotFound;
                    }
                }

                // Item1 is the owning object id. Example: a file of object A whose record names
                // object B is logged as a mismatch under A.
                if (state == FileState.Ok && fileInfo.Item1 != obj.Id)
                    state = FileState.TablesCrossReferenceInconsistency;

                // validate in case when validation is On and the state is still Ok
                if (_validateChecksum && state == FileState.Ok)
                {
                    try
                    {
                        // Any failure to open or hash the file becomes UnableToOpenFile rather
                        // than stopping the run.
                        using (var stream = await ((IFileArchiveAsync)_fileArchive).OpenReadAsync(file.Id, AdminFileAccess.Instance))
                        {
                            var md5 = FileHelper.ComputeMd5(stream);
                            if (!Equals(file.Md5, md5))
                                state = FileState.InvalidChecksum;
                        }
                    }
                    catch
                    {
                        state = FileState.UnableToOpenFile;
                    }
                }

                // log error if metadata indicates the issue
                if (state != FileState.Ok)
                {
                    var objTitle = GetObjectTitle(obj, metadata);
                    _logger.Log(_databaseName, StartTime, state, obj.Id, objTitle, obj.Created, file.Id, file.Name);
                    hasErrors = true;
                    ErrorsCount++;
                }
            }

            return !hasErrors;
        }

        /// <summary>
        /// Checks each database file record in order: its archive is configured, the file exists on
        /// disk in that same archive, and the referenced object exists and still lists the file.
        /// The first check that fails decides the logged state.
        /// </summary>
        protected async Task EnumerateOverMediatorTableAsync(IDictionary<Guid, (Guid, Guid)> filesMap,
            IServerStorageReader reader, DMetadata metadata)
        {
            CheckedCount = 0;
            TotalCount = filesMap.Count;
            Stage = "Checking file -> object database references";

            foreach (var record in filesMap)
            {
                CheckedCount++;
                _cts.Token.ThrowIfCancellationRequested();

                var state = FileState.Ok;

                // Item2 is the record's archive id; if no configured archive matches, the
                // remaining checks for this record are skipped.
                var fa = _fileArchive.Archives.FirstOrDefault(f => f.Id == record.Value.Item2);
                if (fa == null) state = FileState.FileArchiveNotFoundByRefInMediatorTable;
                else
                {
                    // ExistsAsync reports both whether the file is present and which archive holds
                    // it, so a file stored in an archive other than the recorded one is caught
                    // here.
                    var faIdTuple = await ((IFileArchiveAsync)_fileArchive).ExistsAsync(record.Key);
                    var isFaExist = faIdTuple.exists;
                    var faId = faIdTuple.archiveId;
                    if (!isFaExist) state = FileState.FileFromMediatorTableIsNotFoundOnDisk;
                    else if (faId != record.Value.Item2)
                        state = FileState.TablesCrossReferenceInconsistency;
                }

                // Object checks run only when the archive checks passed.
                if (state == FileState.Ok)
                {
                    var obj = await reader.LoadObjectAsync(record.Value.Item1);
                    if (obj == null)
                        state = FileState.ReferencedObjectIsMissesInMediator;
                    else
                    {
                        var file = obj.AllSnapshots().SelectMany(x => x.Files)
                            .FirstOrDefault(f => f.Id == record.Key);
                        if (file == null) state = FileState.ReferencedObjectMissesMediatorFile;
                    }
                }

                // log error if metadata indicates the issue
                if (state != FileState.Ok)
                {
                    // The object is loaded again for the log entry; if it is missing, a fixed
                    // title, DateTime.MinValue and an empty file name are logged instead.
                    var sourceObj = await reader.LoadObjectAsync(record.Value.Item1);
                    var objTitle = sourceObj != null ? GetObjectTitle(sourceObj, metadata) : "Nullable object with id";
                    var objTime = sourceObj?.Created ?? DateTime.MinValue;
                    var file = sourceObj?.AllSnapshots().SelectMany(x => x.Files)
                        .FirstOrDefault(f => f.Id == record.Key);
                    var filename = file?.Name ?? string.Empty;
                    _logger.Log(_databaseName, StartTime, state, record.Value.Item1, objTitle, objTime, record.Key,
                        filename);
                    HasErrors = true;
                    ErrorsCount++;
                }
            }
        }

        /// <summary>
        /// Lists every file in every configured archive and matches names parsed as Guids against
        /// the record map; TotalCount stays zero because the file count is not known before
        /// listing.
        /// </summary>
        protected async Task EnumerateOverFileArchiveOnDiskAsync(IDictionary<Guid, (Guid, Guid)> filesMap,
            IServerStorageReader reader)
        {
            CheckedCount = 0;
            TotalCount = 0;
            Stage = "Checking file system entries";

            // Archive names come from the database and are used only in log titles.
            var faIdToName = await LoadFaInformationAsync(reader);
            foreach (var fa in _fileArchive.Archives)
            {
                var files = await FaUtil.EnumerateFileArchiveAsync(fa);
                foreach (var file in files)
                {
                    CheckedCount++;
                    var fileName = Path.GetFileName(file);
                    _cts.Token.ThrowIfCancellationRequested();

                    var state = FileState.Ok;

                    // The TryParse result is ignored: a name that is not a Guid leaves id as
                    // Guid.Empty, and the IsEmpty check below decides whether the file is
                    // examined.
                    Guid.TryParse(fileName, out var id);
                    if (!id.IsEmpty())
                    {
                        // Example: a file named by an id with no record is MissedInFaTable only
                        // when unlinked-file validation is on; a recorded file found in archive X
                        // while its record names archive Y is a mismatch.
                        if (!filesMap.ContainsKey(id) && _validateUnlinkedFiles)
                            state = FileState.MissedInFaTable;
                        else if (filesMap.ContainsKey(id) && filesMap[id].Item2 != fa.Id)
                            state = FileState.TablesCrossReferenceInconsistency;
                    }

                    if (state != FileState.Ok)
                    {
                        // Each title names the file and the archive it was found in.
                        var title = string.Empty;
                        if (state == FileState.MissedInFaTable)
                            title =
                                $"Can not find a file archive record for the existing file [{fileName}] in FA [{faIdToName[fa.Id]}]";
                        else if (state == FileState.TablesCrossReferenceInconsistency)
                            title = $"File {fileName} is located in the improper FA {faIdToName[fa.Id]} (from mediator)";

                        _logger.Log(_databaseName, StartTime, state, title);
                        HasErrors = true;
                        ErrorsCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a log title from the object's title and its type name, for example "Report 12,
        /// type: &lt;Document&gt;"; the type is resolved from a cache built over the metadata.
        /// </summary>
        private static string GetObjectTitle(DObject obj, DMetadata metadata)
        {
            var types = TypesCache.GetTypeCache(metadata);
            var type = types.ById(obj.TypeId);
            return obj.GetTitle(type) + ", type: <" + type.Name + ">";
        }
    }
}
