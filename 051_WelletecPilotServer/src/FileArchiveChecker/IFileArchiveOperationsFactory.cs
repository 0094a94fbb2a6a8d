/*
 * Creates the four kinds of file archive operation (check, migration analysis, migration and
 * cleaning), each for a named database and its connection data, and returns every one as
 * IFileArchiveOperation.
 */
using Welletec.Pilot.Server.Core;
using System;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    public interface IFileArchiveOperationsFactory
    {
        /// <summary>
        /// validateUnlinkedFiles is optional and defaults to false.
        /// </summary>
        IFileArchiveOperation GetCheckOperation(string databaseName, IDatabaseConnectionData connectionData, bool validateChecksum, bool validateUnlinkedFiles = false);

        IFileArchiveOperation GetMigrationAnalysisOperation(string databaseName, IDatabaseConnectionData connectionData, Guid archiveNameFrom, DateTime from, DateTime to, bool all, bool actual, string extMask, Guid parentObjectId);

        /// <summary>
        /// Unlike analysis, migration also takes the storage pool and a target archive id.
        /// </summary>
        IFileArchiveOperation GetMigrationOperation(string databaseName, IDatabaseConnectionData connectionData, IServerStoragePool pool, Guid archiveFrom, Guid archiveTo, DateTime from, DateTime to, bool all, bool actual, string extMask, Guid parentObjectId);

        IFileArchiveOperation GetCleaningOperation(string databaseName, IDatabaseConnectionData connectionData, string targetFolder);
    }
}
