/*
 * Combines several configured archive volumes, local folders or S3 buckets, behind one archive
 * interface. Construction reads the archive records from storage to pick the one writable volume,
 * then prepares each volume's root folder and marker file. It sends file writes, reads and uploads
 * to a volume chosen by the access strategy, while existence checks and deletes scan the volumes
 * in order. Volume add, delete and writable switches made here are announced through the Redis
 * manager when one is given. Matching events from other servers are applied to the shared locked
 * list only.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Utils;
using FileHelper = Welletec.Pilot.Common.Utils.FileHelper;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.RedisConnector;
using log4net;

namespace Welletec.Pilot.Server
{
    public class FileArchiveMultivolume : IFileArchiveAsync, IDisposable, IFileArchivesContainer, IFileArchiveManagement, IRedisFileArchiveListener
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(FileArchiveMultivolume));
        private const string FA_COLLECTION_EMPTY = "[FileArchivesMultivolume]: File archives collection from settings can not be empty";
        private const string FA_COLLECTION_MEDIATOR_EMPTY = "[FileArchivesMultivolume]: File archives collection from Mediator table can not be empty";
        private const string FA_PARAMETERS_DUPLICATION = "[FileArchivesMultivolume]: File Archive with such ID or folder is already present in the database";
        private const string FAS_NO_WRITABLE_ENTRY_IN_DB = "[FileArchivesMultivolume]: No archive with WRITABLE access is found in Mediator table";
        private const string FAS_NO_WRITABLE = "[FileArchivesMultivolume]:  No archive with WRITABLE access is found for {0}";
        private const string FAS_NO_WRITABLE_FOR_DATABASE = "[FileArchivesMultivolume]: No archive with WRITABLE access is found for the database";
        private const string FAS_MANY_WRITABLE = "[FileArchivesMultivolume]: Too many archives with WRITABLE access are found";
        private const string FA_NO_COMMON_ROOT = "[FileArchivesMultivolume]: Multivolume file archive does not have a single RootFolder";
        private const string FA_NO_TEMP = "[FileArchivesMultivolume]: Multivolume file archive does not have a single Temp folder";
        private const string FA_NO_ID = "[FileArchivesMultivolume]: Multivolume file archive does not have a single GUID identifier";

        private readonly IServerStoragePool _serverStorage;
        private readonly LockedArchiveList _lockedFaList;
        private readonly IFileByGuidAccessStrategy _accessStrategy;
        private readonly IRedisDatabaseManager _redisManager;
        private readonly IDisposable _redisFileArchiveSubscription;

        /// <summary>
        /// Id of the current writable volume. It is set at startup and by both the local and the
        /// Redis-driven writable switch, and it backs the Writable property.
        /// </summary>
        protected Guid _writableFaGuid;
        protected readonly ArchivesListWithEnvironment _faList;

        public FileArchiveMultivolume(string databasePath, List<IFileArchiveParameter> paths, IServerStoragePool serverStorage,
            IRedisDatabaseManager redisManager = null)
        {
            if (!paths.Any())
                throw new PilotServerException(FA_COLLECTION_EMPTY);
            _serverStorage = serverStorage;
            _lockedFaList = new LockedArchiveList(paths);
            _faList = new ArchivesListWithEnvironment(_lockedFaList, serverStorage);
            // Writability must be restored before the folders are prepared, because each marker
            // file records the volume's IsWritable flag at the time it is written.
            RestoreWritablilityFromDatabaseAsync(databasePath).GetAwaiter().GetResult();
            EnsureFoldersAreReady();
            _accessStrategy = new FileByGuidAccessStrategy(serverStorage, this);
            _redisManager = redisManager;
            // Subscribing last means Redis events can reach this instance only after the volume
            // list and the access strategy exist.
            _redisFileArchiveSubscription = redisManager?.Subscribe(this);
        }

        /// <summary>
        /// Восстанавливает свойство многотомной FileArchive из таблицы Mediator. 
        /// </summary>
        /// <param name="databasePath"></param>
        private async Task RestoreWritablilityFromDatabaseAsync(string databasePath)
        {
            // The archive records from storage decide which configured volume is writable. Exactly
            // one record must be flagged; zero records or more than one writable record throws.
            var faRecords = await _serverStorage.Reader.GetFileArchivesAsync();
            var currentFa = faRecords.FirstOrDefault(fa => fa.IsWritable);
            if (faRecords.Count == 0)
                throw new PilotServerException(FA_COLLECTION_MEDIATOR_EMPTY);
            // An entry with empty Id, null Name, default CreationDate and no writable flag means
            // no record is marked writable, so startup fails.
            if (currentFa.Id == Guid.Empty && currentFa.Name == null && currentFa.CreationDate == default)
                if (!currentFa.IsWritable)
                    throw new PilotServerException(FAS_NO_WRITABLE_ENTRY_IN_DB);
            if (faRecords.Count(fa => fa.IsWritable) > 1)
                throw new PilotServerException(FAS_MANY_WRITABLE);

            await _faList.SetWritableAsync(currentFa.Id);
            _writableFaGuid = currentFa.Id;

            // The writable id from storage may match none of the configured volumes. In that case
            // the writable id and every configured id and root are logged before failing.
            if (!_faList.Archives.Any(fa => fa.IsWritable))
            {
                _logger.Warn(string.Format(FAS_NO_WRITABLE, databasePath));
                _logger.Warn("[FileArchiveMultivolume]: Writable id from mediator = " + currentFa.Id);
                foreach (var fa in _faList.Archives)
                    _logger.Warn("[FileArchiveMultivolume]: available: " + fa.Id + "/" + fa.RootFolder);

                throw new PilotServerException(FAS_NO_WRITABLE_FOR_DATABASE);
            }
        }

        /// <summary>
        /// Runs for every configured volume, not only the writable one. A marker that cannot be
        /// confirmed sets that volume's Status to WriteAccessForbidden instead of throwing.
        /// </summary>
        private void EnsureFoldersAreReady()
        {
            foreach (var fa in _faList.Archives)
            {
                CreateRootFolder(fa);
                CheckOrCreateArchiveInternalFileMarkerAsync(fa).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Volumes are asked in list order and the first hit wins. The returned Guid is the id of
        /// the volume that holds the file, or Guid.Empty when none does.
        /// </summary>
        public async Task<(bool, Guid)> ExistsAsync(Guid id)
        {
            foreach (var fa in _faList.Archives)
            {
                var (isFaExist, faId) = await fa.ExistsAsync(id);
                if (isFaExist)
                    return (true, faId);
            }
            return (false, Guid.Empty);
        }

        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos)
        {
            // The access strategy picks the target volume for the file id.
            var fa = _accessStrategy.GetFAforWrite(id);
            await fa.PutFileChunkAsync(id, buffer, pos);
        }

        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos, bool isLast)
        {
            var fa = _accessStrategy.GetFAforWrite(id);
            await fa.PutFileChunkAsync(id, buffer, pos, isLast);
        }

        public async Task<Guid> PutFileInArchiveAsync(DFileBody fileBody)
        {
            var fa = _accessStrategy.GetFAforWrite(fileBody.Id);
            return await fa.PutFileInArchiveAsync(fileBody);
        }

        public async Task<byte[]> GetFileChunkAsync(Guid id, long pos, int count, IFileAccess fileAccess)
        {
            var fa = await _accessStrategy.GetFAforReadAsync(id, fileAccess);
            return await fa.GetFileChunkAsync(id, pos, count, fileAccess);
        }

        public async Task<long> GetFilePositionAsync(Guid id)
        {
            var fa = _accessStrategy.GetFAforUpload(id);
            return await fa.GetFilePositionAsync(id);
        }

        public async Task DeleteFileFromArchiveAsync(Guid id)
        {
            foreach (var writableFileArchive in _faList.Archives)
            {
                // Only the first volume reporting the file is deleted from. The loop stops there,
                // so a copy held by a later volume is left in place.
                var (exist, _) = await writableFileArchive.ExistsAsync(id);
                if (exist)
                {
                    await writableFileArchive.DeleteFileFromArchiveAsync(id);
                    break;
                }
            }
        }

        /// <summary>
        /// Открывает файл на чтение
        /// </summary>
        /// <param name="id">идентификатор файла</param>
        /// <returns>FileStream</returns>
        public async Task<Stream> OpenReadAsync(Guid id, IFileAccess fileAccess)
        {
            var fa = await _accessStrategy.GetFAforReadAsync(id, fileAccess);
            return await fa.OpenReadAsync(id, fileAccess);
        }

        public void Dispose()
        {
            _faList.Dispose();
            // The storage pool passed to the constructor is disposed here too, so the caller must
            // not use it after disposing this archive.
            _serverStorage.Dispose();
            _redisFileArchiveSubscription?.Dispose();
        }

        public virtual async Task<IFileArchiveAsync> AddFileArchiveAsync(Guid faId, FileArchiveRecord faRecord, string faName)
        {
            // A duplicate id is refused before anything is created.
            var exsitingFa = _faList.Get(faId);
            if (exsitingFa != null)
                throw new PilotServerException(FA_PARAMETERS_DUPLICATION);

            var fa = await _faList.AddFileArchiveAsync(faId, faRecord, faName);
            // The folder is created from the record rather than the archive object, so S3 records
            // get no directory.
            CreateRootFolder(faRecord);
            await CheckOrCreateArchiveInternalFileMarkerAsync((IWritableFileArchive)fa);

            // Other servers are told only after the local add, folder and marker have succeeded.
            _redisManager?.NotifyFileArchiveAdded(faId, faRecord, faName);

            return fa;
        }

        /// <summary>
        /// This is the handler for an add announced by another server. It updates only the locked
        /// list: no folder, no marker and no new notification, so the event is not sent out again.
        /// </summary>
        public virtual async Task OnFileArchiveAddedAsync(Guid faId, FileArchiveRecord folder, string faName)
        {
            var exsitingFa = _faList.Get(faId);
            if (exsitingFa != null)
                throw new PilotServerException(FA_PARAMETERS_DUPLICATION);

            await _lockedFaList.AddFileArchiveAsync(faId, folder, faName);
        }

        public virtual async Task DeleteFileArchiveAsync(Guid id)
        {
            var fa = _faList.Get(id);
            // Markers are removed before the volume leaves the list. Marker removal swallows its
            // own errors, so the volume is deleted even when its files can't be reached.
            await RemoveFileArchiveMarkerAsync(fa);
            await _faList.DeleteFileArchiveAsync(id);

            _redisManager?.NotifyFileArchiveDeleted(id);
        }

        public virtual async Task OnFileArchiveDeletedAsync(Guid faId)
        {
            await _lockedFaList.DeleteFileArchiveAsync(faId);
        }

        public virtual async Task SetWritableAsync(Guid id)
        {
            await _faList.SetWritableAsync(id);
            _writableFaGuid = id;

            _redisManager?.NotifyFileArchiveIsWritable(id);
        }

        /// <summary>
        /// This is the Redis counterpart of SetWritableAsync. It updates the locked list and the
        /// writable id without notifying again.
        /// </summary>
        public virtual async Task OnFileArchiveIsWritableAsync(Guid faId)
        {
            await _lockedFaList.SetWritableAsync(faId);
            _writableFaGuid = faId;
        }

        /// <summary>
        /// The combined archive has no single root, temp folder or id, so these members throw
        /// instead of picking one volume.
        /// </summary>
        public string RootFolder =>
            throw new PilotServerException(FA_NO_COMMON_ROOT);

        public bool CanAddFileArchive(Guid id, string folder) => _faList.CanAddFileArchive(id, folder);

        public bool CanDeleteArchive(Guid id) => _faList.CanDeleteArchive(id);

        public IFileArchiveAsync Get(Guid id)
        {
            return _faList.Get(id);
        }

        public bool IsTemp(Guid id) =>
            throw new PilotServerException(FA_NO_TEMP);

        public bool IsEmpty => _faList.Archives.Count == 0;

        public Guid Id => throw new PilotServerException(FA_NO_ID);

        public ReadOnlyCollection<IWritableFileArchive> Archives => _faList.Archives;

        /// <summary>
        /// This returns whatever the list holds for the stored id, looked up on each read.
        /// </summary>
        public IFileArchiveAsync Writable => _faList.Get(_writableFaGuid);

        private static async Task CheckOrCreateArchiveInternalFileMarkerAsync(IWritableFileArchive fa)
        {
            // The marker is named after the volume id with the .pilotfa extension and sits in the
            // volume root, for example a root of D:\fa1 gives D:\fa1\{id}.pilotfa.
            var innerMarkerFile = Path.Combine(fa.RootFolder, fa.Id + ".pilotfa");
            var faMarkerInfo = new FaMarkerInfo(fa.Id, fa.IsWritable);
            switch (fa)
            {
                case FileArchiveS3Writable fileArchiveS3:
                    var s3MarkerPath = FileArchives.S3FileHelper.PathConvertToS3(innerMarkerFile);
                    // Any old S3 marker is deleted before rewriting, then the write is checked by
                    // an existence query. A missing object only marks the volume
                    // WriteAccessForbidden and does not throw.
                    await fileArchiveS3.S3FileHelper.DeleteFileSafeAsync(s3MarkerPath);
                    var faInfo = FaMarkerInfo.GetFaMarker(s3MarkerPath, faMarkerInfo);
                    await fileArchiveS3.S3FileHelper.WriteToFileAsync(s3MarkerPath, faInfo);
                    var isFileExist = await fileArchiveS3.S3FileHelper.IsFileExistAsync(s3MarkerPath);
                    if (!isFileExist)
                        fa.Status = Verification.WriteAccessForbidden;
                    break;
                default:
                {
                    // пишем маркерный файл, но предварительно удалив его (атрибуты)
                    if (File.Exists(innerMarkerFile)) FileHelper.DeleteFile(innerMarkerFile);
                    FaMarkerInfo.WriteToFile(innerMarkerFile, faMarkerInfo);
                    // When the marker can't be seen after writing, the volume is flagged
                    // WriteAccessForbidden. The Status is never reset to Valid here.
                    if (!File.Exists(innerMarkerFile)) fa.Status = Verification.WriteAccessForbidden;
                    break;
                }
            }
        }

        private static async Task RemoveFileArchiveMarkerAsync(IFileArchiveAsync fa)
        {
            try
            {
                if (fa is FileArchiveS3Writable s3FileArchive)
                {
                    // Every .pilotfa file in the root is removed, not only this volume's own id
                    // marker.
                    var allFiles = await s3FileArchive.S3FileHelper.GetFilesListAsync(s3FileArchive.RootFolder, ".pilotfa");
                    foreach (var file in allFiles)
                        await s3FileArchive.S3FileHelper.DeleteFileSafeAsync(file);
                }
                else
                {
                    var dir = new DirectoryInfo(fa.RootFolder);
                    foreach (var file in dir.EnumerateFiles("*.pilotfa"))
                        FileHelper.DeleteFile(file.FullName);
                }
            }
            catch (Exception)
            {

            }
        }

        private static void CreateRootFolder(IWritableFileArchive fa)
        {
            // Only local writable volumes get a directory; for S3 volumes the root is a key
            // prefix.
            if (fa is FileArchiveWritable)
                DirectoryHelper.CreateDirectory(fa.RootFolder, false);
        }
        private static void CreateRootFolder(FileArchiveRecord fa)
        {
            if (!fa.IsS3)
                DirectoryHelper.CreateDirectory(fa.Path, false);
        }
    }
}
