/*
 * Extends the multivolume file archive so that each archive change is also recorded in the
 * databases configuration for one database. Add, delete and set-writable calls made on this class
 * write the configuration with a last argument of true before delegating to the base class. The
 * On...Async handlers pass false. The handlers first check local state and return early when the
 * change is already in place, so a repeated notification does not update the configuration twice.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public class FileArchiveManagementWithConfig : FileArchiveMultivolume
    {
        private readonly string _databaseName;
        private readonly IDatabasesConfiguration _dbConfig;

        public FileArchiveManagementWithConfig(string databaseName, IDatabasesConfiguration dbConfig, string databasePath, List<IFileArchiveParameter> paths, IServerStoragePool serverStorage, IRedisDatabaseManager redisManager = null)
            : base(databasePath, paths, serverStorage, redisManager)
        {
            _databaseName = databaseName;
            _dbConfig = dbConfig;
        }

        public override async Task<IFileArchiveAsync> AddFileArchiveAsync(Guid faId, FileArchiveRecord faRecord, string faName)
        {
            // The configuration is updated first; if that call throws, the base archive is never
            // added.
            await _dbConfig.AddFileArchiveAsync(_databaseName, faId, faRecord, true);
            return await base.AddFileArchiveAsync(faId, faRecord, faName);
        }

        public override async Task DeleteFileArchiveAsync(Guid faId)
        {
            _dbConfig.DeleteFileArchive(_databaseName, faId, true);
            await base.DeleteFileArchiveAsync(faId);
        }

        public override async Task SetWritableAsync(Guid faId)
        {
            _dbConfig.SetFileArchiveWritable(_databaseName, faId, true);
            await base.SetWritableAsync(faId);
        }

        public override async Task OnFileArchiveIsWritableAsync(Guid faId)
        {
            // An archive that is already the writable one is skipped, so the configuration is not
            // rewritten.
            if (faId == _writableFaGuid)
            {
                return;
            }
            
            _dbConfig.SetFileArchiveWritable(_databaseName, faId, false);
            await base.OnFileArchiveIsWritableAsync(faId);
        }

        public override async Task OnFileArchiveAddedAsync(Guid faId, FileArchiveRecord folder, string faName)
        {
            if (_faList.Get(faId) != null)
            {
                return;
            }
            await _dbConfig.AddFileArchiveAsync(_databaseName, faId, folder, false);
            await base.OnFileArchiveAddedAsync(faId, folder, faName);
        }

        public override async Task OnFileArchiveDeletedAsync(Guid faId)
        {
            if (_faList.Get(faId) == null)
            {
                return;
            }
            _dbConfig.DeleteFileArchive(_databaseName, faId, false);
            await base.OnFileArchiveDeletedAsync(faId);
        }
    }
}
