/*
 * Resolves and caches one file archive per database name, built from the folder that the database
 * configuration reports.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;

namespace Welletec.Pilot.Server
{
    internal class FileArchiveConfiguration : IFileArchiveConfiguration
    {
        private readonly IDatabasesConfiguration _dbConfig;
        /// <summary>
        /// Only successful lookups are stored, so a name that failed to resolve is tried again on
        /// the next call.
        /// </summary>
        private readonly IDictionary<string, IFileArchive> _cache = new ConcurrentDictionary<string, IFileArchive>(); 

        public FileArchiveConfiguration(IDatabasesConfiguration dbConfig)
        {
            _dbConfig = dbConfig;
        }

        public IFileArchive GetFileArchive(string databaseName)
        {
            IFileArchive archive;
            if (!_cache.TryGetValue(databaseName, out archive))
            {
                var fileArchiveFolder = _dbConfig.GetFileArchiveFolder(databaseName);
                // A null or empty folder is treated as an unknown database and raises the
                // not-found error instead of creating an archive on an empty path.
                if (string.IsNullOrEmpty(fileArchiveFolder))
                {
                    throw new PilotServerException("Database [" + databaseName + "] not found");
                }

                archive = new FileArchiveThreadSafe(new FileArchive(fileArchiveFolder, true)); 
                _cache[databaseName] = archive;
            }

            return archive;
        }
    }
}
