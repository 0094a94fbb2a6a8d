using System.Collections.Generic;
using System.IO;
using System.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Imports into a new database: it is created and launched as the admin API creates one, then
    /// held in RunningCommand while the importer writes through its storage; finishing stops and
    /// starts it, so the imported data is loaded anew, and rebuilds its object search index.
    /// </summary>
    internal partial class DatabaseManager
    {
        public IImporter StartImport(string databaseName, string databaseDirectory, string fileArchiveFolder)
        {
            if (_databaseStateStorage.Exists(databaseName))
                throw new PilotServerException("Database [" + databaseName + "] already exists");
            var databaseFullPath = Path.Combine(databaseDirectory, databaseName + SpecialDirectoryProvider.DatabaseFileExtension);
            if (File.Exists(databaseFullPath))
                throw new PilotServerException("The specified database file " + databaseFullPath + " already exists. Please, specify a different filename.");

            Directory.CreateDirectory(databaseDirectory);
            Directory.CreateDirectory(fileArchiveFolder);
            File.Create(databaseFullPath).Dispose();
            File.Create(DatabaseSettings.GetMessagesDatabaseFilename(databaseFullPath)).Dispose();
            File.Create(DatabaseSettings.GetJournalDatabaseFilename(databaseFullPath)).Dispose();
            AddDatabase(databaseName, databaseFullPath, new List<FileArchiveRecord> { new FileArchiveRecord(fileArchiveFolder) });
            WaitQueue(databaseName);
            // Clients are kept out while the import runs; from this state the database can be
            // stopped.
            _databaseStateStorage.SetDatabaseState(databaseName, DatabaseState.RunningCommand, true);

            var database = GetDatabaseCore(databaseName);
            return new Importer(databaseName, database.ServerStoragePool, database.FileArchive);
        }

        public void FinishImport(IImporter importer)
        {
            var databaseName = ((Importer)importer).DatabaseName;
            importer.Dispose();
            StopDatabase(databaseName);
            // The listeners hear of the stop on their own thread, too late to drop the pool's
            // copy (its metadata read before the import) before the start: dropped here.
            RemoveDatabase(databaseName);
            StartDatabase(databaseName);
            WaitQueue(databaseName);
            // StartImport made the search index empty and a start rebuilds only a missing one: the
            // imported objects are indexed here, as the admin API's rebuild does.
            ReindexDatabase(databaseName);
            WaitQueue(databaseName);
        }

        public void CancelImport(IImporter importer)
        {
            importer.Dispose();
            DetachDatabase(((Importer)importer).DatabaseName, false);
        }

        /// <summary>
        /// Returns once the work queued for the database (its launch) is done and its search
        /// indexes are built (a database can't be stopped while Indexing).
        /// </summary>
        private void WaitQueue(string databaseName)
        {
            _backgroundWorker.EnqueueAsync(databaseName, () => { }).GetAwaiter().GetResult();
            while (GetDatabaseState(databaseName).Value == DatabaseState.Indexing)
                Thread.Sleep(100);
        }
    }
}
