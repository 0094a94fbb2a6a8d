/*
 * Read-side view of the server's database configuration. It gives the list of database parameters
 * and lookups by name, file name or Guid. It also gives the per-database state, id, warm-up flag
 * and text search URL. Node-wide settings include logging, the pipe name, the node id, read-only
 * mode, parallel-change switching and the config database connector. Only DefaultPath is writable
 * here.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public interface IDatabaseConfigurationData
    {
        IList<DatabaseParameters> GetDatabases();
        List<string> GetDatabaseNameList();
        bool ContainsDatabasesDuplicates();
        bool ExistsDatabaseFilename(string filename);
        bool ExistsDatabaseName(string database);
        bool ExistsDatabaseId(Guid id);
        /// <summary>
        /// These two overloads return the same DatabaseParameters type, looked up either by name or
        /// by database Guid.
        /// </summary>
        DatabaseParameters GetDatabaseItem(string databaseName);
        DatabaseParameters GetDatabaseItem(Guid dbId);
        DatabaseState GetDatabaseState(string databaseName);
        string DefaultPath { get; set; }
        Guid GetDatabaseId(string database);
        bool ShouldWarmUpDatabase(string database);
        string GetTextSearchServerUrl(string database);
        bool IsAutomationLoggingEnabled { get; }
        bool IsFileReadJournalingEnabled { get; }
        bool EnableCSharpScriptDebug { get; }
        string PipeName { get; }
        Guid NodeId { get; }
        string LogFilePath { get; }
        int LogFileSize { get; }
        bool IsReadOnlyNode { get; }
        IConfigDatabaseConnector ConfigDbConnector { get; }
        bool AreParallelChangesDisabled { get; }
    }
}
