/*
 * Creates and caches one FileArchiveManagementWithConfig per database name. Names are matched
 * case-insensitively, so "Db" and "db" share one archive. GetFileArchive builds the archive from
 * the configured folders and connection data on first request. GetCachedFileArchive only reads the
 * cache and throws when there is no entry. DeleteDatabase drops the entry, so the next
 * GetFileArchive builds a new archive.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    class FileArchivesFactory : IFileArchiveConfiguration
    {
        private readonly IDatabasesConfiguration _dbConfig;
        private readonly IDictionary<string, IFileArchiveAsync> _cache;

        public FileArchivesFactory(IDatabasesConfiguration dbConfig)
        {
            _dbConfig = dbConfig;
            _cache = new ConcurrentDictionary<string, IFileArchiveAsync>(StringComparer.InvariantCultureIgnoreCase);
        }

        public IFileArchiveAsync GetFileArchive(string databaseName, IServerStoragePool serverStorage, IRedisDatabaseManager redisManager = null)
        {
            if (!_cache.TryGetValue(databaseName, out var result))
            {
                var folders = _dbConfig.GetFileArchives(databaseName);
                var connectionData = _dbConfig.GetDatabaseConnectionData(databaseName);
                result = new FileArchiveManagementWithConfig(databaseName, _dbConfig, connectionData.ConnectionData, folders, serverStorage, redisManager);
                _cache[databaseName] = result;
            }

            // Later calls return the cached archive and ignore the serverStorage and redisManager
            // passed to them.
            return result;
        }

        public IFileArchiveAsync GetCachedFileArchive(string databaseName)
        {
            if (!_cache.TryGetValue(databaseName, out var result))
            {
                throw new ApplicationException("No fa cached for database " + databaseName);
            }

            return result;
        }

        public void DeleteDatabase(string databaseName)
        {
            _cache.Remove(databaseName);
        }
    }
}
