/*
 * Presents several file archives, local folders and S3 buckets, as one archive that serves reads,
 * writes and deletes by file GUID. The constructor reads the mediator table to learn which archive
 * is writable, then makes sure every archive has its root folder and a marker file, and finally
 * subscribes to Redis. Per-file calls search the archives in list order or route through
 * `_accessStrategy`, which gets `this` so it can pick a volume. Local changes go through `_faList`
 * and are published to Redis; the `On…` callbacks apply changes received from Redis straight to
 * `_lockedFaList` and publish nothing. `_writableFaGuid` caches the id of the one writable archive
 * that `Writable` looks up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.FileArchives;
using log4net;

namespace Welletec.Pilot.Server
{
    public class FileArchiveMultivolume : IFileArchiveAsync, IFileArchivesContainer, IFileArchiveManagement, IRedisFileArchiveListener
    {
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
        /// Id of the one archive with writable access; set at startup from the mediator table and
        /// changed by both `SetWritableAsync` and `OnFileArchiveIsWritableAsync`.
        /// </summary>
        protected Guid _writableFaGuid;
        protected readonly ArchivesListWithEnvironment _faList;
        private readonly ILog _logger = LogManager.GetLogger(typeof(FileArchiveMultivolume));

        /// <summary>
        /// The order matters: writability must be restored before `EnsureFoldersAreReady`, because
        /// the marker files record each archive's `IsWritable` flag. The Redis subscription comes
        /// last, so no notification reaches a half-built instance. Async steps are blocked on
        /// because a constructor cannot await.
        /// </summary>
        public FileArchiveMultivolume(string databasePath, List<IFileArchiveParameter> paths, IServerStoragePool serverStorage, IRedisDatabaseManager redisManager = null)
        {
            if (!paths.Any())
                throw new PilotServerException(FA_COLLECTION_EMPTY);

            _serverStorage = serverStorage;
            _lockedFaList = new LockedArchiveList(paths);
            _faList = new ArchivesListWithEnvironment(_lockedFaList, serverStorage);
            RestoreWritablilityFromDatabaseAsync(databasePath).GetAwaiter().GetResult();
            EnsureFoldersAreReady();
            _accessStrategy = new FileByGuidAccessStrategy(serverStorage, this);
            _redisManager = redisManager;
            _redisFileArchiveSubscription = redisManager?.Subscribe(this);
        }

        /// <summary>
        /// Asks each archive in turn and returns the first hit with the id that archive reports;
        /// `(false, Guid.Empty)` means no volume holds the file.
        /// </summary>
        public async Task<(bool, Guid)> ExistsAsync(Guid id)
        {
            foreach (var archive in _faList.Archives)
            {
                var (found, foundId) = await archive.ExistsAsync(id);
                if (found)
                    return (true, foundId);
            }
            return (false, Guid.Empty);
        }

        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos)
        {
            await _accessStrategy.GetFAforWrite(id).PutFileChunkAsync(id, buffer, pos);
        }
        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos, bool isLast)
        {
            await _accessStrategy.GetFAforWrite(id).PutFileChunkAsync(id, buffer, pos, isLast);
        }

        public async Task<Guid> PutFileInArchiveAsync(DFileBody fileBody)
        {
            return await _accessStrategy.GetFAforWrite(fileBody.Id).PutFileInArchiveAsync(fileBody);
        }

        public async Task<byte[]> GetFileChunkAsync(Guid id, long pos, int count, IFileAccess fileAccess)
        {
            return await (await _accessStrategy.GetFAforReadAsync(id, fileAccess)).GetFileChunkAsync(id, pos, count, fileAccess);
        }

        public async Task<long> GetFilePositionAsync(Guid id)
        {
            return await _accessStrategy.GetFAforUpload(id).GetFilePositionAsync(id);
        }

        /// <summary>
        /// Deletes only from the first archive that reports the file; if none has it, the call does
        /// nothing and does not throw.
        /// </summary>
        public async Task DeleteFileFromArchiveAsync(Guid id)
        {
            foreach (var writableFileArchive in _faList.Archives)
            {
                var (found, foundId) = await writableFileArchive.ExistsAsync(id);
                if (found) {
                    await writableFileArchive.DeleteFileFromArchiveAsync(id);
                    return;
                }
            }
        }

        public async Task<Stream> OpenReadAsync(Guid id, IFileAccess fileAccess)
        {
            return await (await _accessStrategy.GetFAforReadAsync(id, fileAccess)).OpenReadAsync(id, fileAccess);
        }

        /// <summary>
        /// Takes ownership of the storage pool passed to the constructor and disposes it along with
        /// every archive.
        /// </summary>
        public void Dispose()
        {
            _faList.Dispose();
            _serverStorage.Dispose();
            _redisFileArchiveSubscription?.Dispose();
        }

        /// <summary>
        /// A multivolume archive has no single root, temp folder or id, so these three members
        /// throw on every access.
        /// </summary>
        public string RootFolder { get { throw new PilotServerException(FA_NO_COMMON_ROOT); } }

        public bool IsTemp(Guid id) { throw new PilotServerException(FA_NO_TEMP); }

        public Guid Id { get { throw new PilotServerException(FA_NO_ID); } }

        /// <summary>
        /// Rejects an id that is already registered, then adds the archive, creates its folder
        /// (local only) and writes its marker. Only then does it tell other nodes through Redis.
        /// The cast assumes the list returns an `IWritableFileArchive`.
        /// </summary>
        public virtual async Task<IFileArchiveAsync> AddFileArchiveAsync(Guid faId, FileArchiveRecord faRecord, string faName)
        {
            if (_faList.Get(faId) != null)
                throw new PilotServerException(FA_PARAMETERS_DUPLICATION);

            var fa = await _faList.AddFileArchiveAsync(faId, faRecord, faName);
            CreateRootFolder(faRecord);
            await CheckOrCreateArchiveInternalFileMarkerAsync((IWritableFileArchive)fa);
            _redisManager?.NotifyFileArchiveAdded(faId, faRecord, faName);
            return fa;
        }

        /// <summary>
        /// Applies an addition announced by another node; folders and markers are left to the node
        /// that made the change.
        /// </summary>
        public virtual async Task OnFileArchiveAddedAsync(Guid faId, FileArchiveRecord folder, string faName)
        {
            if (_faList.Get(faId) != null)
                throw new PilotServerException(FA_PARAMETERS_DUPLICATION);
            await _lockedFaList.AddFileArchiveAsync(faId, folder, faName);
        }
        
        public virtual async Task DeleteFileArchiveAsync(Guid id)
        {
            // The marker is removed while the archive is still in the list, because `Get` will not
            // find it after deletion.
            await RemoveFileArchiveMarkerAsync(_faList.Get(id));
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
        
        public virtual async Task OnFileArchiveIsWritableAsync(Guid faId)
        {
            await _lockedFaList.SetWritableAsync(faId);
            _writableFaGuid = faId;
        }

        public bool CanAddFileArchive(Guid id, string folder)
        {
            return _faList.CanAddFileArchive(id, folder);
        }

        public bool CanDeleteArchive(Guid id)
        {
            return _faList.CanDeleteArchive(id);
        }

        public IFileArchiveAsync Get(Guid id)
        {
            return _faList.Get(id);
        }
        
        public bool IsEmpty => _faList.Archives.Count == 0;
        public System.Collections.ObjectModel.ReadOnlyCollection<IWritableFileArchive> Archives => _faList.Archives;


        /// <summary>
        /// Resolves the cached writable id on every access, so it follows `SetWritableAsync` and
        /// Redis updates.
        /// </summary>
        public IFileArchiveAsync Writable { get { return _faList.Get(_writableFaGuid); } }

        #region circumstantial

        /// <summary>
        /// Each mediator tuple is read as (id, …, date, isWritable). With no writable row,
        /// `FirstOrDefault` returns an all-default tuple, which the second check detects. For
        /// example, flags false/true/false pick the second row, while two true flags throw
        /// `FAS_MANY_WRITABLE`. If the writable id matches none of the configured archives, no
        /// archive ends up writable: every available volume is logged and startup fails.
        /// </summary>
        private async Task RestoreWritablilityFromDatabaseAsync(string databasePath)
        {
            var fasMediatorList = await _serverStorage.Reader.GetFileArchivesAsync();
            var mediatorWritableFa = fasMediatorList.FirstOrDefault(fa => fa.Item4);

            if (fasMediatorList.Count == 0)
                throw new PilotServerException(FA_COLLECTION_MEDIATOR_EMPTY);
            if (mediatorWritableFa.Item1 == Guid.Empty && mediatorWritableFa.Item2 == null && mediatorWritableFa.Item3 == DateTime.MinValue &&
                !mediatorWritableFa.Item4)
                throw new PilotServerException(FAS_NO_WRITABLE_ENTRY_IN_DB);
            if (fasMediatorList.Count(fa => fa.Item4) > 1)
                throw new PilotServerException(FAS_MANY_WRITABLE);

            await _faList.SetWritableAsync(mediatorWritableFa.Item1);
            _writableFaGuid = mediatorWritableFa.Item1;

            if (!_faList.Archives.Any(fa => fa.IsWritable))
            {
                _logger.Warn(string.Format(FAS_NO_WRITABLE, databasePath));
                _logger.Warn("[FileArchiveMultivolume]: Writable id from mediator = " + mediatorWritableFa.Item1);
                foreach (var archive in _faList.Archives)
                    _logger.Warn("[FileArchiveMultivolume]: available: " + archive.Id + "/" + archive.RootFolder);
                throw new PilotServerException(FAS_NO_WRITABLE_FOR_DATABASE);
            }
        }
        /// <summary>
        /// Runs for every configured archive at startup, so each one has a folder and a fresh
        /// marker before any request.
        /// </summary>
        private void EnsureFoldersAreReady()
        {
            foreach (var fileArchive in _faList.Archives)
            {
                CreateRootFolder(fileArchive);
                CheckOrCreateArchiveInternalFileMarkerAsync(fileArchive).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// The marker is `&lt;RootFolder&gt;/&lt;Id&gt;.pilotfa`. It is deleted and rewritten on
        /// every call so its writable flag stays current. A marker that cannot be found after the
        /// write marks the archive `Verification.Error` instead of throwing.
        /// </summary>
        private static async Task CheckOrCreateArchiveInternalFileMarkerAsync(IWritableFileArchive fa)
        {
            var markerFilePath = Path.Combine(fa.RootFolder, fa.Id + ".pilotfa");
            var faMarker = new FaMarkerInfo(fa.Id, fa.IsWritable);

            if (fa is FileArchiveS3Writable fileArchiveS3)
            {
                var s3MarkerPath = S3FileHelper.PathConvertToS3(markerFilePath);
                await fileArchiveS3.S3FileHelper.DeleteFileSafeAsync(s3MarkerPath);
                var faMarkerStr = FaMarkerInfo.GetFaMarker(s3MarkerPath, faMarker);
                await fileArchiveS3.S3FileHelper.WriteToFileAsync(s3MarkerPath, faMarkerStr);
                var s3Exist = await fileArchiveS3.S3FileHelper.IsFileExistAsync(s3MarkerPath);
                if (!s3Exist)
                    fa.Status = Verification.Error;
                return;
            }
            if (File.Exists(markerFilePath))
                FileHelper.DeleteFile(markerFilePath);

            FaMarkerInfo.WriteToFile(markerFilePath, faMarker);
            if (!File.Exists(markerFilePath))
                fa.Status = Verification.Error;
        }

        /// <summary>
        /// Deletes every `.pilotfa` file under the archive root. Any exception is swallowed,
        /// including the one raised for a null archive, so marker cleanup never blocks deletion of
        /// the archive.
        /// </summary>
        private static async Task RemoveFileArchiveMarkerAsync(IFileArchiveAsync fa)
        {
            try
            {
                if (fa is FileArchiveS3Writable s3FileArchive)
                {
                    var filePathes = await s3FileArchive.S3FileHelper.GetFilesListAsync(s3FileArchive.RootFolder, ".pilotfa");
                    foreach (var filePath in filePathes)
                    {
                        await s3FileArchive.S3FileHelper.DeleteFileSafeAsync(filePath);
                    }
                    return; 
                }
                var folder = new DirectoryInfo(fa.RootFolder);
                foreach (var file in folder.EnumerateFiles("*.pilotfa"))
                {
                    FileHelper.DeleteFile(file.FullName);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Only local archives need a directory; S3 keys need no folder to exist.
        /// </summary>
        private static void CreateRootFolder(IWritableFileArchive fa)
        {
            if (fa is FileArchiveWritable)
                DirectoryHelper.CreateDirectory(fa.RootFolder, false);
        }

        private static void CreateRootFolder(FileArchiveRecord fa)
        {
            if (fa.IsS3 == false )
                DirectoryHelper.CreateDirectory(fa.Path, false);
        }
        #endregion
    }
}
