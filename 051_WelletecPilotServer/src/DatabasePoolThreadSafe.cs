using System.Collections.Generic;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// Database pool thread safe.
    /// </summary>
    internal class DatabasePoolThreadSafe : IDatabasePool
    {
        /// <summary>
        /// All calls are forwarded to this pool while holding one shared lock, so at most one pool
        /// operation runs at a time across every method here.
        /// </summary>
        private readonly IDatabasePool _pool;
        /// <summary>
        /// A private lock object keeps outside code from taking the same monitor and blocking or
        /// deadlocking the pool.
        /// </summary>
        private readonly object _locking = new object();

        /// <summary>
        /// Parameter constructor
        /// </summary>
        /// <param name="pool"></param>
        public DatabasePoolThreadSafe(IDatabasePool pool)
        {
            _pool = pool;
        }
        /// <summary>
        /// Get list of database names
        /// </summary>
        /// <returns>List of database names</returns>
        public List<string> GetDatabaseNameList()
        {
            lock (_locking)
            {
                return _pool.GetDatabaseNameList();
            }
        }
        /// <summary>
        /// Returns access to database (after authentification). Is used for data exchange with the server.
        /// </summary>
        ///<param name="database">database</param>
        ///<param name="fileArchive">file archive associated with database</param>
        /// <returns>database</returns>
        public IDatabase GetDatabase(string database, out IFileArchive fileArchive)
        {
            // The lock only covers obtaining the database and archive; using the returned objects
            // afterwards is not serialized by this wrapper.
            lock (_locking)
            {
                return _pool.GetDatabase(database, out fileArchive);
            }
        }
        /// <summary>
        /// Get administrator 
        /// </summary>
        /// <param name="database">database alias</param>
        /// <returns>database administrator module</returns>
        public IDatabaseAdministrator GetAdministrator(string database)
        {
            lock (_locking)
            {
                return _pool.GetAdministrator(database);
            }
        }
        /// <summary>
        /// Starts import and returns exclusive access to database
        /// </summary>
        /// <param name="database">database alias</param>
        /// <param name="databaseFolder">folder with database used in import</param>
        /// <param name="fileArchiveFolder">folder with file archive used in import</param>
        /// <returns>Import model</returns>
        public IImporter StartImport(string database, string databaseFolder, string fileArchiveFolder)
        {
            // Starting an import holds the same lock as removal and update, so the pool cannot
            // change while the import is being set up.
            lock (_locking)
            {
                return _pool.StartImport(database, databaseFolder, fileArchiveFolder);
            }
        }

        /// <summary>
        /// Finishing and cancelling take the shared lock as well, so ending an import never
        /// overlaps another pool operation.
        /// </summary>
        public void FinishImport(IImporter importer)
        {
            lock (_locking)
            {
                _pool.FinishImport(importer);
            }
        }

        public void CancelImport(IImporter importer)
        {
            lock (_locking)
            {
                _pool.CancelImport(importer);
            }
        }

        /// <summary>
        /// Update database in database pool
        /// </summary>
        /// <param name="database">database</param>
        public void UpdateDatabase(string database)
        {
            lock (_locking)
            {
                _pool.UpdateDatabase(database);
            }
        }

        /// <summary>
        /// Remove database from database pool
        /// </summary>
        /// <param name="database">database</param>
        public void RemoveDatabase(string database)
        {
            // Removal waits for any listing, open or import call in progress, because all of them
            // share one lock.
            lock (_locking)
            {
                _pool.RemoveDatabase(database);
            }
        }
    }
}
