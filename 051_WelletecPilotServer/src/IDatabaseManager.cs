/*
 * Server-wide manager of hosted databases. It combines provider lookups with startup
 * initialisation and disposal. It enumerates names and states and controls each database's
 * lifecycle: start, stop, state change, rename, compress, reindex, add, and detach with an
 * optional id reset. InitDatabases loads the set, and imports run through an importer object.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Server.Core.gRPC;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    public interface IDatabaseManager : IDatabaseProvider, IStartupInitializable, IDisposable
    {
        IEnumerable<string> GetDatabaseNames();
        Welletec.Pilot.Core.IDatabaseStateValueReadOnly GetDatabaseState(string databaseName);
        bool GetDatabaseIsClustered(string databaseName);
        Dictionary<string, DatabaseState> GetDatabaseStates();
        void RenameDatabase(string oldDatabaseName, string newDatabaseName);
        void CompressDatabase(string databaseName);
        void SetDatabaseState(string databaseName, DatabaseState state);
        void StartDatabase(string databaseName);
        void StopDatabase(string databaseName);
        void DetachDatabase(string databaseName, bool resetDatabaseId);
        void ReindexDatabase(string databaseName);
        /// <summary>
        /// indexPath defaults to null; file archive records are passed alongside the connection
        /// data string.
        /// </summary>
        void AddDatabase(string databaseName, string databaseConnectionData, List<FileArchiveRecord> fileArchives, string indexPath = null);
        void InitDatabases();
        /// <summary>
        /// Creates the database and returns the importer that fills it; finishing launches it with
        /// the imported data, cancelling detaches it.
        /// </summary>
        IImporter StartImport(string databaseName, string databaseDirectory, string fileArchiveFolder);
        /// <summary>
        /// Both take the importer returned by StartImport.
        /// </summary>
        void FinishImport(IImporter importer);
        void CancelImport(IImporter importer);
    }
}
