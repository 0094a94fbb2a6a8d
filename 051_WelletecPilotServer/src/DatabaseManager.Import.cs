using System.Collections.Generic;
using System.IO;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Imports into a new database: it is created and launched as the admin API creates one, the
    /// importer writes through its storage, and finishing restarts it so the data is loaded anew.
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

            var database = GetDatabaseCore(databaseName);
            return new Importer(databaseName, database.ServerStoragePool, database.FileArchive);
        }

        public void FinishImport(IImporter importer)
        {
            var databaseName = ((Importer)importer).DatabaseName;
            importer.Dispose();
            StopDatabase(databaseName);
            StartDatabase(databaseName);
            WaitQueue(databaseName);
        }

        public void CancelImport(IImporter importer)
        {
            importer.Dispose();
            DetachDatabase(((Importer)importer).DatabaseName, false);
        }

        /// <summary>
        /// Returns once the work queued for the database (its launch) is done.
        /// </summary>
        private void WaitQueue(string databaseName)
        {
            _backgroundWorker.EnqueueAsync(databaseName, () => { }).GetAwaiter().GetResult();
        }
    }
}
