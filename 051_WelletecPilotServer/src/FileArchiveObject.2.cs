/*
 * Serves file-archive calls for one authenticated connection, using the session's database name to
 * pick the cached archive and the database. Chunk reads, writes and resume positions go straight
 * to that archive, with this object passed along as the access checker. ValidateAccessAsync checks
 * read rights on the owning object, records a read-journal entry, and remembers the file for the
 * rest of the session. File listing is a three-step protocol: PrepareFileListAsync takes a
 * snapshot under a new id, EnumerateFileListAsync pages through it, and CloseFileListAsync frees
 * it.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataModifier;
using Welletec.Pilot.Server.ActionsLogger;
using Welletec.Pilot.Server.Api.Contracts;
using Welletec.Pilot.Server.Core;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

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
        /// Built lazily by GetLogger on the first journaled read, then reused.
        /// </summary>
        private IUserActionLogger _userActionLogger;

        /// <summary>
        /// File ids that have already passed validation in this session. It is keyed only by file
        /// id, so a later call for the same file returns true whatever objectId it passes.
        /// </summary>
        private readonly ConcurrentHashSet<Guid> _validatedFiles = new ConcurrentHashSet<Guid>();
        /// <summary>
        /// Snapshots of archive entries keyed by list id, one for each open listing, and kept until
        /// CloseFileListAsync removes them.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IReadOnlyList<(Guid, Guid, Guid)>> _listsDictionary = new ConcurrentDictionary<Guid, IReadOnlyList<(Guid, Guid, Guid)>>();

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
            {
                return _userActionLogger;
            }
            var databaseName = _auth.DatabaseName;
            var database = _databaseProvider.GetDatabase(databaseName);
            _userActionLogger = new UserActionLogger(database, _databasesConfig.IgnoreUserActionsLogging);
            return _userActionLogger;
        }

        public string UserLogin => _auth.UserLogin;

        /// <summary>
        /// Gives false when the object is not a DObject or the person lacks ReadAccess; nothing is
        /// cached or journaled then.
        /// </summary>
        public async Task<bool> ValidateAccessAsync(Guid fileId, Guid objectId)
        {
            if (_validatedFiles.Contains(fileId))
            {
                return true;
            }
            var databaseProvider = _databaseProvider.GetDatabase(_auth.DatabaseName);

            var o = await databaseProvider.CachingLayer.GetObjectAsync(objectId);
            var obj = o as DObject;

            if (obj == null)
            {
                return false;
            }
            var access = await databaseProvider.ObjectSecurity.CalcAccessAsync(obj, AccessSubject.ByPerson(_auth.Person));
            if (!access.HasFlag(AccessLevel.ReadAccess))
            {
                return false;
            }

            // Checks again because a parallel call may have validated the same file during the
            // awaits above. Journaling happens only when enabled in the database configuration.
            if (!_validatedFiles.Contains(fileId) && _databasesConfig.IsFileReadJournalingEnabled)
            {
                var logger = GetLogger();
                // If the type id is not in the cache, type stays null and is passed to the logger
                // as is.
                databaseProvider.MetadataStorage.TypesCache.Types.TryGetValue(obj.TypeId, out var type);
                await databaseProvider.ServerStoragePool.UseJournalWriterAsync(async writer =>
                {
                    await logger.LogFileReadAsync(_ipAddress, fileId, DateTime.UtcNow, obj, type, _auth.Person, writer);
                });
            }

            _validatedFiles.TryAdd(fileId);
            return true;
        }

        /// <summary>
        /// Passes this object as the IFileAccess argument to the archive's GetFileChunkAsync.
        /// </summary>
        public Task<byte[]> GetFileChunkAsync(Guid id, long pos, int count)
        {
            return _fileArchiveConfig.GetCachedFileArchive(_auth.DatabaseName).GetFileChunkAsync(id, pos, count, this);
        }

        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos)
        {
            await _fileArchiveConfig.GetCachedFileArchive(_auth.DatabaseName).PutFileChunkAsync(id, buffer, pos);
        }

        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos, bool isLast)
        {
            await _fileArchiveConfig.GetCachedFileArchive(_auth.DatabaseName).PutFileChunkAsync(id, buffer, pos, isLast);
        }

        public async Task<long> GetFilePositionAsync(Guid id)
        {
            return await _fileArchiveConfig.GetCachedFileArchive(_auth.DatabaseName).GetFilePositionAsync(id);
        }

        /// <summary>
        /// Completes without doing anything at this layer.
        /// </summary>
        public Task PutFileInArchiveAsync(DFileBody fileBody)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// The full entry list is read once and kept. The returned count lets the client plan its
        /// paged calls.
        /// </summary>
        public async Task<(Guid, int)> PrepareFileListAsync()
        {
            var listId = Guid.NewGuid();
            IServerStorageReader reader = _databaseProvider.GetDatabase(_auth.DatabaseName).ServerStoragePool.Reader;
            _listsDictionary[listId] = await reader.GetAllFilesArchiveEntriesAsync();
            return (listId, _listsDictionary[listId].Count);
        }

        /// <summary>
        /// An unknown or closed listId throws KeyNotFoundException from the indexer. With offset
        /// 100 and count 50 the result holds entries 100 to 149, or fewer near the end. Only the
        /// first two tuple items are returned.
        /// </summary>
        public async Task<IEnumerable<(Guid, Guid)>> EnumerateFileListAsync(Guid listId, int offset, int count)
        {
            var resultList = new List<(Guid, Guid)>(count);

            foreach (var (Id, Guid1, Guid2) in _listsDictionary[listId].Skip(offset).Take(count))
            {
                var faId = Id;
                var fileId = Guid1;

                resultList.Add((faId, fileId));
            }

            return await Task.FromResult(resultList);
        }

        /// <summary>
        /// An unknown id is ignored, so closing twice does not throw.
        /// </summary>
        public async Task CloseFileListAsync(Guid listId)
        {
            await Task.FromResult(_listsDictionary.TryRemove(listId, out var _));
        }
    }
}
