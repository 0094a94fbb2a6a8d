/*
 * Keeps at most one file archive operation per database name and lets callers look it up, replace
 * it, stop it or drop it. Every access locks the dictionary, so calls from several threads see one
 * consistent entry per database.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.DataClasses;
using log4net;

namespace Welletec.Pilot.Server.FileArchiveChecker
{
    internal class FileArchiveOperationsPool : IFileArchiveOperationsPool
    {
        private readonly Dictionary<string, IFileArchiveOperation> _operations = new Dictionary<string, IFileArchiveOperation>();

        /// <summary>
        /// Returns null when no operation was registered for the name or CleanOperation removed it.
        /// </summary>
        public IFileArchiveOperation Open(string databaseName)
        {
            lock (_operations)
            {
                return _operations.TryGetValue(databaseName, out var operation) ? operation : null;
            }
        }
        public void StartNew(IFileArchiveOperation operation, string databaseName)
        {
            lock (_operations)
            {
                // Only an operation still Running blocks a new one. A finished or cancelled one
                // is replaced.
                if (_operations.TryGetValue(databaseName, out var operationRunning) &&
                    operationRunning.State == FileArchiveCheckOperationState.Running)
                {
                    throw new InvalidOperationException($"FileArchiveCheckOperation is already running on {databaseName} database");
                }
                _operations[databaseName] = operation;
            }
        }

        public void Stop(string databaseName)
        {
            lock (_operations)
            {
                // Open takes the same lock again; C# locks are reentrant on the owning thread, so
                // this does not block.
                var operation = Open(databaseName);
                // Finished operations stay in the pool until CleanOperation, so Stop still reaches
                // them and only an unknown name throws.
                if (operation == null) throw new InvalidOperationException($"FileArchiveCheckOperation is not running on {databaseName} database");
                operation.Stop();
            }
        }

        public void CleanOperation(string databaseName)
        {
            lock (_operations)
            {
                // Removing an unknown name does nothing.
                _operations.Remove(databaseName);
            }
        }

        public void StopAll()
        {
            // Logs a warning, then stops every stored operation under the lock, whatever its
            // state.
            LogManager.GetLogger(typeof(FileArchiveOperationsPool)).Warn($"[Stop all] is called for Migration operations");
            lock (_operations)
            {
                foreach (var name in _operations.Keys)
                {
                    _operations[name].Stop();
                }
            }
        }
    }
}
