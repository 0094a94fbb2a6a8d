/*
 * Builds the file-archive operations for one database and gives each one the shared logger and
 * storage factory. The migration, analysis and cleaning operations built here start running in
 * their own constructors, so the caller receives an operation that is already working.
 */
using Welletec.Pilot.Server.Core;
using System;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
  class FileArchiveOperationsFactory : IFileArchiveOperationsFactory
  {
    private readonly IFileArchiveConfiguration _faConfig;
    private readonly IFileArchiveOperationLogger _logger;
    private readonly IServerStorageFactory _serverStorageFactory;

    public FileArchiveOperationsFactory(IFileArchiveConfiguration config, IFileArchiveOperationLogger logger, IServerStorageFactory serverStorageFactory)
    {
      _faConfig = config;
      _logger = logger;
      _serverStorageFactory = serverStorageFactory;
    }

    public IFileArchiveOperation GetCheckOperation(string databaseName,
        IDatabaseConnectionData connectionData,
        bool validateChecksum,
        bool validateUnlinkedFiles = false)
    {
      // The archive comes from the configuration's cache for this database.
      var fa = _faConfig.GetCachedFileArchive(databaseName);

      return new FileArchiveCheckOperation(databaseName, connectionData, fa, validateChecksum, validateUnlinkedFiles, _logger, _serverStorageFactory);
    }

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
      // Analysis needs only the source archive id, so no archive object is looked up.
      return new FileArchiveMigrationAnalysisOperation(databaseName, connectionData, archiveNameFrom, from, to, all, actual, extMask, parentObjectId, _logger, _serverStorageFactory);
    }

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
      var fa = _faConfig.GetCachedFileArchive(databaseName);
      // Migration always uses the pool-based variant, with the pool the caller supplies.
      return new FileArchiveMigrationOperationStoragePoolBased(databaseName, connectionData, pool, fa, fromId, toId, from, to, all, actual, extMask, parentObjectId, _logger, _serverStorageFactory);
    }

    public IFileArchiveOperation GetCleaningOperation(string databaseName, IDatabaseConnectionData connectionData, string targetFolder)
    {
      var fa = _faConfig.GetCachedFileArchive(databaseName);
      // The cached archive must be a file-archive container, or the cleaning constructor throws
      // ArgumentException.
      return new FileArchiveCleaningOperation(databaseName, connectionData, fa, targetFolder, _logger, _serverStorageFactory);
    }
  }
}
