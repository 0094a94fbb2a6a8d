/*
 * Hands out one file archive manager per database name, built from that database's configured
 * archives and connection data. Managers are cached with case-insensitive keys, so "Main" and
 * "main" share one instance.
 */
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Welletec.Pilot.Server
{
    class FileArchivesFactory : IFileArchiveConfiguration
    {
        private readonly IDatabasesConfiguration _dbConfig;
        private readonly IDictionary<string, IFileArchiveAsync> _cache = new ConcurrentDictionary<string, IFileArchiveAsync>(System.StringComparer.InvariantCultureIgnoreCase);

        public FileArchivesFactory(IDatabasesConfiguration dbConfig)
        {
            _dbConfig = dbConfig;
        }

        public IFileArchiveAsync GetFileArchive(string databaseName, IServerStoragePool serverStorage, IRedisDatabaseManager redisManager = null)
        {
            // On a cache hit the stored manager is returned as it is, and any storage pool or
            // Redis manager passed on later calls is ignored.
            if (!_cache.TryGetValue(databaseName, out var fa))
            {
                var faListParameters = _dbConfig.GetFileArchives(databaseName);
                var dbConnectionData = _dbConfig.GetDatabaseConnectionData(databaseName);
                fa = new FileArchiveManagementWithConfig(databaseName, _dbConfig, dbConnectionData.ConnectionData, faListParameters, serverStorage, redisManager);
                _cache[databaseName] = fa;
            }
            return fa;
        }

        public IFileArchiveAsync GetCachedFileArchive(string databaseName)
        {
            if (!_cache.TryGetValue(databaseName, out var fa))
                throw new System.ApplicationException("No fa cached for database " + databaseName);
            return fa;
        }

        public void DeleteDatabase(string databaseName)
            => _cache.Remove(databaseName);
    }
}
