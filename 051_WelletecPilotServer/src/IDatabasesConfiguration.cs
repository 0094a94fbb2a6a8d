/*
 * Full mutable database configuration. It joins the read-only data, the logic settings, the
 * replace-and-save contract and disposal. It adds and deletes databases and file archives, and
 * sets state, version, session id and database id. It also renames databases, toggles license file
 * use and configures the RabbitMQ connection. Most mutators take a save flag that defaults to
 * true.
 */
using System;
using System.Collections.Generic;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Core;

namespace Welletec.Pilot.Server
{
    public interface IDatabasesConfiguration: IDatabaseConfigurationData, IDatabaseLogicConfiguration, IConfiguration, IDisposable
    {
        string RealIpHeaderName { get; }

        /// <summary>
        /// Adding a database needs an IServerStorageFactory; indexPath defaults to null.
        /// </summary>
        System.Threading.Tasks.Task AddDatabaseAsync(string name, string connectionData, List<FileArchiveRecord> fileArchives, IServerStorageFactory storageFactory, string indexPath = null, bool save = true);

        void DeleteDatabase(string databaseName, bool save = true);

        IDatabaseConnectionData GetDatabaseConnectionData(string databaseName);

        List<IFileArchiveParameter> GetFileArchives(string databaseName);

        /// <summary>
        /// The state, version, session id and database id setters take no save flag.
        /// </summary>
        void SetDatabaseState(string databaseName, DatabaseState state);

        void SetDatabaseVersion(string databaseName, long version);

        void SetSessionId(string databaseName, Guid sessionId);

        void SetDatabaseId(string database, System.Guid id);

        bool UseLicenseFile { get; set; }

        System.Threading.Tasks.Task AddFileArchiveAsync(string databaseName, Guid faId, FileArchiveRecord folder, bool save = true);

        void DeleteFileArchive(string databaseName, Guid faId, bool save = true);

        void SetFileArchiveWritable(string databaseName, Guid faId, bool save = true);

        void RenameDatabase(string oldName, string newName, bool save = true);

        void SetRabbitMq(string hostname, int port, string username, string password, bool save = true);

        void DeleteRabbitMq(bool save = true);
    }
}
