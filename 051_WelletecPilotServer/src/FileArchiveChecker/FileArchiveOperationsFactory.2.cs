/*
 * Builds the file archive operations for a database and passes each of them the shared logger and
 * storage factory. The check, migration and cleaning operations get the database's cached file
 * archive from the configuration; the analysis only reads records and needs none. The migration,
 * cleaning and analysis constructors start their work immediately, so each of those calls launches
 * a new run.
 */
using System;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    internal class FileArchiveOperationsFactory : IFileArchiveOperationsFactory
    {
        private readonly IFileArchiveConfiguration _faConfig;
        private readonly IFileArchiveOperationLogger _logger;
        private readonly IServerStorageFactory _serverStorageFactory;

        public FileArchiveOperationsFactory(IFileArchiveConfiguration config, 
            IFileArchiveOperationLogger logger,
            IServerStorageFactory serverStorageFactory)
        {
            _faConfig = config;
            _logger = logger;
            _serverStorageFactory = serverStorageFactory;
        }

        /// <summary>
        /// validateUnlinkedFiles defaults to false, so callers that omit it get a check without
        /// that option.
        /// </summary>
        public IFileArchiveOperation GetCheckOperation(string databaseName,
            IDatabaseConnectionData connectionData, 
            bool validateChecksum,
            bool validateUnlinkedFiles = false)
        {
            var fileArchive = _faConfig.GetCachedFileArchive(databaseName);
            return new FileArchiveCheckOperation(databaseName, connectionData, fileArchive, validateChecksum, validateUnlinkedFiles, _logger, _serverStorageFactory);
        }

        /// <summary>
        /// Takes the same filters as GetMigrationOperation, so its counts can be set against what
        /// that migration would select, but needs no target archive.
        /// </summary>
        public IFileArchiveOperation GetMigrationAnalysisOperation(string databaseName,
            IDatabaseConnectionData connectionData,
            Guid archiveNameFrom,
            DateTime from,
            DateTime to,
            bool all,
            bool actual,
            string extMask,
            Guid parentObjectId)
        {
            return new FileArchiveMigrationAnalysisOperation(
                databaseName, 
                connectionData,
                archiveNameFrom, 
                from, 
                to,
                all,
                actual, 
                extMask, 
                parentObjectId, 
                _logger,
                _serverStorageFactory);
        }

        /// <summary>
        /// The caller's pool supplies a writer for each record move; the source and target archives
        /// are looked up by id inside the cached archive, which must support archive management.
        /// </summary>
        public IFileArchiveOperation GetMigrationOperation(string databaseName, 
            IDatabaseConnectionData connectionData, 
            IServerStoragePool pool,
            Guid fromId,
            Guid toId,
            DateTime from,
            DateTime to,
            bool all,
            bool actual,
            string extMask,
            Guid parentObjectId)
        {
            var fileArchive = _faConfig.GetCachedFileArchive(databaseName);
            return new FileArchiveMigrationOperationStoragePoolBased(databaseName, 
                connectionData,
                pool, 
                fileArchive, 
                fromId, 
                toId, 
                from, 
                to,
                all,
                actual,
                extMask,
                parentObjectId,
                _logger,
                _serverStorageFactory);
        }

        /// <summary>
        /// The cached archive must be a container of archives, or the cleaning constructor throws
        /// ArgumentException.
        /// </summary>
        public IFileArchiveOperation GetCleaningOperation(string databaseName, 
            IDatabaseConnectionData connectionData, 
            string targetFolder)
        {
            var fileArchive = _faConfig.GetCachedFileArchive(databaseName);
            return new FileArchiveCleaningOperation(databaseName, connectionData, fileArchive, targetFolder, _logger, _serverStorageFactory);
        }
    }

}
