/*
 * Serves file archive requests for one authenticated session. Each chunk and position call looks
 * up the cached archive for the session's database name and forwards to it, passing itself as the
 * IFileAccess for reads. ValidateAccessAsync checks that the person may view the owning object,
 * writes a file-read journal entry when that is enabled, and remembers the file so the check runs
 * once per file. File lists are snapshots of all archive entries, kept under a new list id until
 * closed so they can be paged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.ActionsLogger;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Utils;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataModifier;

namespace Welletec.Pilot.Server
{
    public class FileArchiveObject : IFileArchiveAsyncApi, IFileAccess
    {
        private readonly IAuthenticationObject _auth;
        private readonly string _ipAddress;
        private readonly IDatabaseProvider _databaseProvider;
        private readonly IFileArchiveConfiguration _fileArchiveConfig;
        private readonly IDatabasesConfiguration _databasesConfig;
        /// <summary>
        /// Created on first use by GetLogger for the session's database, then reused.
        /// </summary>
        private IUserActionLogger? _userActionLogger;

        /// <summary>
        /// File ids that have already passed ValidateAccessAsync in this session, keyed only by
        /// file id.
        /// </summary>
        private readonly ConcurrentHashSet<Guid> _validatedFiles = new ConcurrentHashSet<Guid>();
        /// <summary>
        /// File list snapshots keyed by list id; PrepareFileListAsync fills them and
        /// CloseFileListAsync removes them.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<Guid, IReadOnlyList<(Guid FileId, Guid ObjectId, Guid ImageId)>> _listsDictionary = new();

        public FileArchiveObject(IFileArchiveConfiguration fileArchiveConfig, IDatabasesConfiguration databasesConfig, IAuthenticationObject auth, IDatabaseProvider databaseProvider)
        {
            _fileArchiveConfig = fileArchiveConfig;
            _databasesConfig = databasesConfig;
            _auth = auth;
            _ipAddress = _auth.EndPoint.Address.ToString();
            _databaseProvider = databaseProvider;
        }

        private IUserActionLogger GetLogger()
        {
            if (_userActionLogger != null)
                return _userActionLogger;
            var databaseName = _auth.DatabaseName;
            var database = _databaseProvider.GetDatabase(databaseName);
            _userActionLogger = new UserActionLogger(database, _databasesConfig.IgnoreUserActionsLogging);
            return _userActionLogger;
        }

        public string UserLogin => _auth.UserLogin;

        /// <summary>
        /// A file id already in the set returns true without touching the database or the journal,
        /// whatever objectId is given. A missing object or a missing View flag returns false and
        /// caches nothing, so a denied file is checked again on the next call.
        /// </summary>
        public async Task<bool> ValidateAccessAsync(Guid fileId, Guid objectId)
        {
            if (_validatedFiles.Contains(fileId))
                return true;

            var database = _databaseProvider.GetDatabase(_auth.DatabaseName);
            var obj = await database.CachingLayer.GetObjectAsync(objectId);
            if (obj is null)
                return false;

            var accessLevel = await database.ObjectSecurity.CalcAccessAsync(obj, AccessSubject.ByPerson(_auth.Person));
            if (!accessLevel.HasFlag(AccessLevel.View))
                return false;

            if (!_validatedFiles.Contains(fileId) && _databasesConfig.IsFileReadJournalingEnabled)
            {
                var logger = GetLogger();
                // If the type is not found, type stays null and is passed to the logger as it is.
                database.MetadataStorage.TypesCache.Types.TryGetValue(obj.TypeId, out var type);
                await database.ServerStoragePool.UseJournalWriterAsync(async writer =>
                {
                    await logger.LogFileReadAsync(_ipAddress, fileId, DateTime.UtcNow, obj, type, _auth.Person, writer);
                });
            }
            // TryAdd leaves the set unchanged when a concurrent call added the same id first.
            _validatedFiles.TryAdd(fileId);
            return true;
        }

        public Task<byte[]> GetFileChunkAsync(Guid id, long pos, int count)
        {
            var archive = _fileArchiveConfig.GetCachedFileArchive(_auth.DatabaseName);
            return archive.GetFileChunkAsync(id, pos, count, this);
        }

        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos)
        {
            var fileArchive = _fileArchiveConfig.GetCachedFileArchive(_auth.DatabaseName);
            await fileArchive.PutFileChunkAsync(id, buffer, pos);
        }

        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos, bool isLast)
        {
            var fileArchive = _fileArchiveConfig.GetCachedFileArchive(_auth.DatabaseName);
            await fileArchive.PutFileChunkAsync(id, buffer, pos, isLast);
        }

        public async Task<long> GetFilePositionAsync(Guid id)
        {
            var fileArchive = _fileArchiveConfig.GetCachedFileArchive(_auth.DatabaseName);
            return await fileArchive.GetFilePositionAsync(id);
        }

        public Task PutFileInArchiveAsync(DFileBody fileBody)
        {
            return Task.CompletedTask;
        }

        public async Task<(Guid ListId, int FilesCount)> PrepareFileListAsync()
        {
            var listId = Guid.NewGuid();
            var reader = _databaseProvider.GetDatabase(_auth.DatabaseName).ServerStoragePool.Reader;
            // Reads all archive entries once; later pages come from this stored copy, not from
            // storage.
            _listsDictionary[listId] = await reader.GetAllFilesArchiveEntriesAsync();
            return (listId, _listsDictionary[listId].Count);
        }

        public async Task<IEnumerable<(Guid fileId, Guid objectId)>> EnumerateFileListAsync(Guid listId, int offset, int count)
        {
            var result = new List<(Guid fileId, Guid objectId)>(count);
            // An unknown or already closed listId makes the indexer throw KeyNotFoundException.
            // Skip and Take return a short or empty page past the end: with 25 entries, offset 20
            // and count 10 give 5 pairs. The image id of each entry is dropped.
            foreach (var faFileInfo in _listsDictionary[listId].Skip(offset).Take(count))
            {
                var (fileId, objectId, _) = faFileInfo;
                result.Add((fileId, objectId));
            }

            return await Task.FromResult(result);
        }

        public async Task CloseFileListAsync(Guid listId)
        {
            await Task.FromResult(_listsDictionary.TryRemove(listId, out _));
        }
    }
}
