/*
 * Keeps one file-archive check operation per database name and starts, looks up and stops them,
 * all under one lock on the operation dictionary. StartNew gets the database file and file archive
 * from configuration and records a new operation. Open returns it for status queries, Stop
 * forwards to it, and the shared logger is exposed so callers can find a run's log file.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    internal class FileArchiveCheckOperationPool : IFileArchiveCheckOperationPool
    {
        private readonly IDatabasesConfiguration _databasesConfiguration;
        private readonly IFileArchiveConfiguration _fileArchiveConfiguration;
        private readonly IFileArchiveCheckOperationLogger _logger;
        /// <summary>
        /// Keyed by database name with the default case-sensitive comparer. Entries are replaced
        /// but never removed, so a finished run stays visible until the next start.
        /// </summary>
        private readonly Dictionary<string, IFileArchiveCheckOperation> _operations = new Dictionary<string, IFileArchiveCheckOperation>();

        public FileArchiveCheckOperationPool(
            IDatabasesConfiguration databasesConfiguration,
            IFileArchiveConfiguration fileArchiveConfiguration,
            IFileArchiveCheckOperationLogger logger)
        {
            _databasesConfiguration = databasesConfiguration;
            _fileArchiveConfiguration = fileArchiveConfiguration;
            _logger = logger;
        }

        public IFileArchiveCheckOperationLogger Logger
        {
            get { return _logger; }
        }

        public IFileArchiveCheckOperation Open(string databaseName)
        {
            lock (_operations)
            {
                IFileArchiveCheckOperation operation;
                // Returns null only when no operation was ever started for the name; a finished or
                // stopped operation is still returned.
                return _operations.TryGetValue(databaseName, out operation) ? operation : null;
            }
        }

        public void StartNew(string databaseName, bool validateChecksum)
        {
            lock (_operations)
            {
                IFileArchiveCheckOperation operation;
                // Only a running operation blocks a restart; an operation in any other state is
                // overwritten by the new one below.
                if (_operations.TryGetValue(databaseName, out operation) &&
                    operation.State == FileArchiveCheckOperationState.Running)
                {
                    throw new InvalidOperationException("FileArchiveCheckOperation is already running on " + databaseName + " database");
                }

                var dbFilename = _databasesConfiguration.GetDatabaseFilename(databaseName);
                var fileArchive = _fileArchiveConfiguration.GetFileArchive(databaseName);
                operation = new FileArchiveCheckOperation(databaseName, dbFilename, fileArchive, validateChecksum, _logger);
                _operations[databaseName] = operation;
            }
        }

        public void Stop(string databaseName)
        {
            lock (_operations)
            {
                // Open takes the same lock again, which Monitor allows because the owning thread
                // can re-enter it.
                var operation = Open(databaseName);
                // Only a missing entry throws here; an operation that has already ended is still
                // found and gets Stop.
                if (operation == null)
                {
                    throw new InvalidOperationException("FileArchiveCheckOperation is not running on " + databaseName + " database");
                }

                operation.Stop();
            }
        }
    }
}
