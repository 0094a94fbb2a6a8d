/*
 * Keeps the database configuration in step with the multivolume file archive set of one database.
 * Every override updates the configuration first and then lets the base class change the in-memory
 * archives, so a configuration call that throws keeps the base change from happening. The On…
 * handlers check the base archive list before touching the configuration, which makes repeated
 * calls harmless.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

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
            await _dbConfig.AddFileArchiveAsync(_databaseName, faId, faRecord);
            return await base.AddFileArchiveAsync(faId, faRecord, faName);
        }

        public override async Task DeleteFileArchiveAsync(Guid faId)
        {
            _dbConfig.DeleteFileArchive(_databaseName, faId);
            await base.DeleteFileArchiveAsync(faId);
        }

        public override async Task SetWritableAsync(Guid faId)
        {
            _dbConfig.SetFileArchiveWritable(_databaseName, faId);
            await base.SetWritableAsync(faId);
        }

        public override async Task OnFileArchiveIsWritableAsync(Guid faId)
        {
            //Если это СХД где этот СЭД стал активным, то нет смысла его обновлять в конфиге
            if (faId == _writableFaGuid)
                return;
            // Unlike SetWritableAsync, this call passes false as an extra argument to the
            // configuration.
            _dbConfig.SetFileArchiveWritable(_databaseName, faId, false);
            await base.OnFileArchiveIsWritableAsync(faId);
        }

        public override async Task OnFileArchiveAddedAsync(Guid faId, FileArchiveRecord folder, string faName)
        {
            // An archive already in the list is ignored, so a repeated add leaves both the
            // configuration and the base untouched.
            if(_faList.Get(faId) != null)
                return;

            await _dbConfig.AddFileArchiveAsync(_databaseName, faId, folder, false);
            await base.OnFileArchiveAddedAsync(faId, folder, faName);
        }

        public override async Task OnFileArchiveDeletedAsync(Guid faId)
        {
            // Mirrors the add guard: an archive the list does not hold is not deleted a second
            // time.
            if (_faList.Get(faId) == null)
                return;

            _dbConfig.DeleteFileArchive(_databaseName, faId, false);
            await base.OnFileArchiveDeletedAsync(faId);
        }
    }
}
