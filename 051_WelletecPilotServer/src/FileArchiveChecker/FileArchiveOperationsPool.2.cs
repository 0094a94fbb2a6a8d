/*
 * Keeps at most one file archive operation per database name, so callers can start, find, stop and
 * remove them. Every member takes the lock on the dictionary, which makes them callable from
 * several threads.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;
using log4net;
using System;
using System.Collections.Generic;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    class FileArchiveOperationsPool : IFileArchiveOperationsPool
    {
        readonly Dictionary<string, IFileArchiveOperation> _operations = new Dictionary<string, IFileArchiveOperation>();

        public IFileArchiveOperation Open(string databaseName)
        {
            lock(_operations)
            {
                return _operations.TryGetValue(databaseName, out var operation) ? operation : null;
            }
        }

        /// <summary>
        /// Refuses to start while the registered operation for that database is still Running. A
        /// finished, cancelled or missing one is replaced by the new operation.
        /// </summary>
        public void StartNew(IFileArchiveOperation operation, string databaseName)
        {
            lock (_operations)
            {
                if (_operations.TryGetValue(databaseName, out var op) && op.State == FileArchiveCheckOperationState.Running)
                {
                    throw new InvalidOperationException($"{nameof(FileArchiveCheckOperation)} is already running on {databaseName} database");
                }
                _operations[databaseName] = operation;
            }
        }

        public void Stop(string databaseName)
        {
            lock(_operations)
            {
                // Open takes the same lock again, which is allowed because the thread already
                // holds it.
                var operation = Open(databaseName);

                //not found - exception
                if (operation == null)
                    throw new InvalidOperationException($"{nameof(FileArchiveCheckOperation)} is not running on {databaseName} database");

                operation.Stop();
            }
        }

        /// <summary>
        /// Removing a database name that is not registered does nothing.
        /// </summary>
        public void CleanOperation(string databaseName)
        {
            lock (_operations)
            {
                _operations.Remove(databaseName);
            }
        }

        /// <summary>
        /// Calls Stop on every registered operation, whatever its current state.
        /// </summary>
        public void StopAll()
        {
            LogManager.GetLogger(typeof(FileArchiveOperationsPool)).Warn($"[Stop all] is called for Migration operations");

            lock (_operations)
            {
                foreach (string db in _operations.Keys)
                {
                    _operations[db].Stop();
                }
            }
        }
    }
}
