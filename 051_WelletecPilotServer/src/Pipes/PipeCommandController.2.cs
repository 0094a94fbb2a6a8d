/*
 * Carries out administrative commands that arrive over a pipe and sends each result back to the
 * admin client as text. Start registers this controller with the pipe admin server, which then
 * calls ProcessCommand once per command. ProcessCommand picks a handler by the command name and
 * runs it synchronously, blocking on the async handlers. Handlers read their arguments from
 * command.Args through EnsureHaveParameter and throw ApplicationException when something is wrong;
 * ProcessCommand catches any exception and forwards its message to the client. Long-running work
 * is passed to the backup-processes object with callbacks that send completion and error text to
 * the client and write progress to the log.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server.Api;
using Welletec.Pilot.Server.Api.User;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Journal.DAL;
using Welletec.Pilot.Pipes;
using log4net;
using Npgsql;

namespace Welletec.Pilot.Server.Pipes
{
    /// <summary>
    /// Owns the pipe admin server for its lifetime. It sits between the raw pipe commands and the
    /// database manager, the database configuration and the long-running process runner.
    /// </summary>
    internal class PipeCommandController : IPipeCommandController
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PipeCommandController));
        private readonly IBackupLongRunningProcesses _longRunningProcesses;
        private readonly IPipeAdminServer _pipeAdminServer;
        private readonly IDatabaseManager _databaseManager;
        private readonly IDatabasesConfiguration _dbConfig;

        /// <summary>
        /// Optional. When it is null, the PostgreSQL attach passes a null nodeId, and the
        /// administrator creation on a scaled configuration receives null.
        /// </summary>
        private readonly IRedisEventsManager? _redisEventsManager;
        public PipeCommandController(IBackupLongRunningProcesses longRunningProcesses, IPipeAdminServer pipeAdminServer, IDatabaseManager databaseManager, IDatabasesConfiguration dbConfig, IRedisEventsManager? redisEventsManager = null)
        {
            _longRunningProcesses = longRunningProcesses;
            _pipeAdminServer = pipeAdminServer;
            _databaseManager = databaseManager;
            _dbConfig = dbConfig;
            _redisEventsManager = redisEventsManager;
        }

        /// <summary>
        /// Disposes only the pipe server. The other injected dependencies are not disposed here.
        /// </summary>
        public void Dispose()
        {
            _pipeAdminServer?.Dispose();
        }

        /// <summary>
        /// Passes this instance as the command callback. ProcessCommand is only reached after this
        /// call.
        /// </summary>
        public void Start()
        {
            _pipeAdminServer.Start(this);
        }

        /// <summary>
        /// A command name with no matching case falls through the switch, and no reply is sent.
        /// Names are compared exactly, so "--Backup" does not match "--backup".
        /// </summary>
        public void ProcessCommand(PipeCommand command)
        {
            Logger.InfoFormat("Pipe connection callback");
            Logger.InfoFormat("Starting to execute command {0}", command.CommandName);
            try
            {
                switch (command.CommandName)
                {
                    case "--backup":
                    case "-b":
                        RunBackupCommand(command);
                        break;
                    case "--version":
                    case "-v":
                        RunVersionCommand(command);
                        break;
                    case "--listdb":
                    case "-l":
                        ListDatabasesCommand(command);
                        break;
                    case "--compress":
                    case "-c":
                        RunCompressCommand(command);
                        break;
                    case "-at":
                    case "--attach":
                        // GetAwaiter().GetResult() blocks until the async handler finishes. It
                        // rethrows the handler's own exception, not an AggregateException, so the
                        // catch below sends the original message.
                        RunAttachDatabaseCommandAsync(command)
                            .GetAwaiter().GetResult();
                        break;
                    case "-atpg":
                    case "--attachpg":
                        RunAttachPgDatabaseCommandAsync(command)
                            .GetAwaiter().GetResult();
                        break;
                    case "-de":
                    case "--detach":
                        RunDetachDatabaseCommand(command);
                        break;
                    case "-fam":
                    case "--famigrate":
                        RunMigrationCommandAsync(command)
                            .GetAwaiter().GetResult();
                        break;
                    case "-fama":
                    case "--famigrateanalysis":
                        RunMigrationAnalysisCommandAsync(command)
                            .GetAwaiter().GetResult();
                        break;
                    case "-fac":
                    case "--facleanup":
                        RunCleanupFaCommand(command);
                        break;
                    case "-fav":
                    case "--faverify":
                        RunVerifyFaCommand(command);
                        break;
                    case "-fai":
                    case "--fainfo":
                        GetFaInfoCommandAsync(command).GetAwaiter().GetResult();
                        break;
                    case "-faa":
                    case "--faadd":
                        AddFaToDatabaseCommandAsync(command).GetAwaiter().GetResult();
                        break;
                    case "-faas3":
                    case "--faadds3":
                        AddFaS3ToDatabaseCommandAsync(command).GetAwaiter().GetResult();
                        break;
                    case "-fad":
                    case "--fadelete":
                        DeleteFaFromDatabaseCommandAsync(command).GetAwaiter().GetResult();
                        break;
                    case "-faw":
                    case "--fawritable":
                        SetFaWritableCommandAsync(command).GetAwaiter().GetResult();
                        break;
                    case "-a":
                    case "--admin":
                        AddAdministratorCommand(command);
                        break;
                    case "-wc":
                    case "--writeconfiguration": // config file in XML format
                        WriteConfigurationCommand(command);
                        break;
                    case "-rc":
                    case "--readconfiguration": // reads and saves into a file
                        ReadConfigurationCommand(command);
                        break;
                    case "-rmq":
                    case "--rabbitmq":
                        SetRabbitMqConnectionCommand(command);
                        break;
                    case "-drmq":
                    case "--deleterabbitmq":
                        DeleteRabbitMqConnectionCommand(command);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message reaches the client. Nothing is logged here.
                _pipeAdminServer.SendToAdminClient(ex.Message);
            }
        }

        /// <summary>
        /// Loads an XML configuration file and stores it in the configuration database. This works
        /// only when the server uses the scaled (clustered) configuration. The parameter check runs
        /// first, so a missing configfile is reported before the clustering check.
        /// </summary>
        private void WriteConfigurationCommand(PipeCommand command)
        {
            EnsureHaveParameter(command, "configfile", "Configuration file is not specified", out var configFilePath);
            if (!(_dbConfig is DatabasesConfigurationScale scaleDbConfig))
            {
                throw new ApplicationException("Pilot-Server is not clustered.");
            }

            var xmlSerializer = new XmlSerializer(typeof(Core.Configuration));
            // StreamReader throws if the file is missing. Deserialize throws on XML that does not
            // match Core.Configuration. Either message reaches the client through ProcessCommand.
            using (var reader = new StreamReader(configFilePath))
            {
                var config = (Core.Configuration)xmlSerializer.Deserialize(reader);
                ConfigurationDatabaseWriter.UpdateConfigDb(scaleDbConfig.ConfigDbConnector, config);
            }

            _pipeAdminServer.SendToAdminClient($"Success");
        }

        /// <summary>
        /// Does the reverse of WriteConfigurationCommand. It reads the stored configuration string
        /// and writes it to the given path, and File.WriteAllText replaces any existing file there.
        /// </summary>
        private void ReadConfigurationCommand(PipeCommand command)
        {
            EnsureHaveParameter(command, "configfile", "Configuration file is not specified", out var configFilePath);
            if (!(_dbConfig is DatabasesConfigurationScale scaleDbConfig))
            {
                throw new ApplicationException("Pilot-Server is not clustered.");
            }

            var xmlConfigString = scaleDbConfig.ConfigDbConnector.ReadConfigString(SettingsKind.Configuration);
            File.WriteAllText(configFilePath, xmlConfigString);
            _pipeAdminServer.SendToAdminClient($"Success");
        }

        /// <summary>
        /// Creates an administrator from the given login and password. The display name is fixed,
        /// the other profile fields are empty, a fresh Guid is the id and the access level is
        /// AdminAccess.NotSet.
        /// </summary>
        private void AddAdministratorCommand(PipeCommand command)
        {
            EnsureHaveParameter(command, "adminlogin", "Login is not specified", out var login);
            EnsureHaveParameter(command, "adminpassword", "Password is not specified", out var pass);
            
            // The scaled configuration is tested first, so a DatabasesConfigurationScale instance
            // always takes the ...Pg path, even if it would also pass the second test.
            if (_dbConfig is DatabasesConfigurationScale)
            {
                using var serverConfigurationPg = new ServerAdminConfigurationPg(_dbConfig, _redisEventsManager, _dbConfig.ConfigDbConnector);

                serverConfigurationPg.CreateAdministrator(Guid.NewGuid(), login, "Server Administrator", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, pass, AdminAccess.NotSet);
            }
            else if (_dbConfig is DatabasesConfiguration)
            {
                using var serverConfiguration = new ServerAdminConfiguration(_dbConfig);

                serverConfiguration.CreateAdministrator(Guid.NewGuid(), login, "Server Administrator", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, pass, AdminAccess.NotSet);
            }

            // This runs after both branches, whichever of them created the account.
            _pipeAdminServer.SendToAdminClient("Success");
        }

        /// <summary>
        /// Backs the database up before compressing it. The backup destination is built from the
        /// database name plus a suffix stamped with the local time in yyyy-MM-dd_HH-mm-ss form.
        /// Compression runs inside the completion callback, so it starts only when DoBackup reports
        /// success.
        /// </summary>
        private void RunCompressCommand(PipeCommand command)
        {
            EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var dbName);
            var dstPath = _longRunningProcesses.ComposeBackupDestination(dbName, $".backupBeforeCompress{DateTime.Now:yyyy-MM-dd_HH-mm-ss}");
            _longRunningProcesses.DoBackup(dbName, dstPath, () =>
            {
                // Compression errors are reported by this callback itself, so they do not depend
                // on ProcessCommand's catch.
                try
                {
                    _databaseManager.CompressDatabase(dbName);
                    _pipeAdminServer.SendToAdminClient("Compress completed");
                }
                catch (Exception ex)
                {
                    _pipeAdminServer.SendToAdminClient(ex.Message);
                }
            }, errMes => { _pipeAdminServer.SendToAdminClient(errMes); }, true, true);
        }

        /// <summary>
        /// A plain backup to a destination the caller supplies. Completion and errors are reported
        /// through the same two callbacks as in the compress command.
        /// </summary>
        private void RunBackupCommand(PipeCommand command)
        {
            EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var dbName);
            EnsureHaveParameter(command, "destination", "Destination folder is not specified", out var dstPath);
            _longRunningProcesses.DoBackup(dbName, dstPath, () =>
                {
                    _pipeAdminServer.SendToAdminClient("Backup completed");
                }, errMes => { _pipeAdminServer.SendToAdminClient(errMes); }, true, false
            );
        }

        /// <summary>
        /// Attaches an existing PostgreSQL database. The steps, in order: check the arguments,
        /// reject a name that is already registered, bring the database schema up to date, count
        /// its file archives, check the supplied archive paths against that count, then register
        /// the database.
        /// </summary>
        private async Task RunAttachPgDatabaseCommandAsync(PipeCommand command)
        {
            EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var dbName);
            EnsureHaveParameter(command, "pgDatabaseConnectionString", "Database connection string is not specified", out var databaseConnectionString);
            int fasInDatabaseCount;
            IEnumerable<string> fAsToAttachPath;
            string firstFarPath;
            // Requires that at least filearchivepath1 is present. The full path list is gathered
            // later by ExtractFileArchivePaths inside AttachFas.
            EnsureHaveParameter(command, "filearchivepath1", "At least one file archive path must be provided", out firstFarPath);
            EnsureHaveParameter(command, "indexPath", "Database index path is not specified", out var indexPath);
            // GetDatabaseId returns Guid.Empty for a name that is not registered. Any other value
            // means the name is already taken.
            if (_dbConfig.GetDatabaseId(dbName) != Guid.Empty)
            {
                throw new ApplicationException("Database with such name " + dbName + " is already registered");
            }
            // EnsureHaveParameter only checks that the key exists, so an empty connection string
            // has to be caught here.
            if (String.IsNullOrEmpty(databaseConnectionString))
            {
                throw new ApplicationException("connection string is empty");
            }

            var cs = new PgConnectionString
            {
                ConnectionString = databaseConnectionString
            };
            // The updater prepares and updates the target database before the archive count is
            // read, so the count comes from the updated schema.
            using (DatabaseUpdater dbUpdater = ServerStorageFactory.GetDatabaseUpdater(
                       new PgConnectionData
                       {
                           DatabaseName = dbName,
                           PgConnectionString = cs
                       },
                       offlineMode: null,
                       nodeId: _redisEventsManager?.NodeId))
            {
                if (dbUpdater == null)
                {
                    throw new ApplicationException("Failed to create database updater");
                }

                dbUpdater.PrepareDatabase();
                dbUpdater.Update(Guid.NewGuid(), Int32.MaxValue);
            }

            // This count decides the format rules that AttachFas applies.
            fasInDatabaseCount = await GetFAListCountFromStoragePgAsync(databaseConnectionString);
            fAsToAttachPath = AttachFas(command, fasInDatabaseCount);

            // Marker-file paths have already been turned into their folders by AttachFas. The
            // index path is passed only for PostgreSQL databases.
            _databaseManager.AddDatabase(dbName, databaseConnectionString, fAsToAttachPath.Select(x => new FileArchiveRecord(x)).ToList(), indexPath);
            _pipeAdminServer.SendToAdminClient("Database attachment completed successfully");
        }

        /// <summary>
        /// Attaches a file-based database. The database path must point to an existing file, the
        /// archive count is read offline from that file, and no index path is registered.
        /// </summary>
        private async Task RunAttachDatabaseCommandAsync(PipeCommand command)
        {
            EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var dbName);
            EnsureHaveParameter(command, "databasePath", "Database path is not specified", out var databasePath);
            int fasInDatabaseCount;
            IEnumerable<string> fAsToAttachPath;
            string firstFarPath;
            EnsureHaveParameter(command, "filearchivepath1", "At least one file archive path must be provided", out firstFarPath);

            if (_dbConfig.GetDatabaseId(dbName) != Guid.Empty)
            {
                throw new ApplicationException("Database with such name " + dbName + " is already registered");
            }
            if (!File.Exists(databasePath))
            {
                throw new ApplicationException("Database path " + databasePath + " does not exist");
            }

            fasInDatabaseCount = await GetFAListCountFromStorageOfflineAsync(databasePath);
            fAsToAttachPath = AttachFas(command, fasInDatabaseCount);

            _databaseManager.AddDatabase(dbName, databasePath, fAsToAttachPath.Select(x => new FileArchiveRecord(x)).ToList(), null);
            _pipeAdminServer.SendToAdminClient("Database attachment completed successfully");
        }

        /// <summary>
        /// Checks the supplied archive paths against the number of archives the database records. A
        /// count of zero means the old format, which needs exactly one path, either a folder or a
        /// marker file. A nonzero count means the new format: the number of paths must match and
        /// every path must be a marker file. For example, a count of 2 with filearchivepath1 and
        /// filearchivepath2 both pointing to existing marker files passes.
        /// </summary>
        private IEnumerable<string> AttachFas(PipeCommand command, int fasInDatabaseCount)
        {
            var fAsToAttachPath = ExtractFileArchivePaths(command);

            var dBFormatIsNew = fasInDatabaseCount != 0;

            // For example, a database that records 3 archives but receives 2 paths fails here with
            // both numbers in the message.
            if (dBFormatIsNew && fasInDatabaseCount != fAsToAttachPath.Count)
            {
                throw new ApplicationException($"Number of FA [{fAsToAttachPath.Count}] in the parameters list does not coincide with that count [{fasInDatabaseCount}] in the database mediator table");
            }
            if (!dBFormatIsNew && fAsToAttachPath.Count != 1)
            {
                throw new ApplicationException($"Number of FA [{fAsToAttachPath.Count}] in the parameters list does not equal to 1 for databases in the old format");
            }

            foreach (var fapath in fAsToAttachPath)
            {
                var markerFileEntry = FaMarkerInfo.IsFaMarkerFile(fapath);

                // A marker entry must exist as a file, and any other entry must exist as a folder.
                if (markerFileEntry && !File.Exists(fapath))
                    throw new ApplicationException("File archive marker file " + fapath + " does not exist");
                if (!markerFileEntry && !Directory.Exists(fapath))
                    throw new ApplicationException("File archive folder " + fapath + " does not exist");

                if (dBFormatIsNew && !markerFileEntry)
                    throw new ApplicationException("If attach db in new format, parameters should contain path to marker file. " + fapath + " - not marker file path");
            }

            // Each marker file is replaced by the folder that contains it, and folder paths pass
            // through unchanged. The result is a lazy sequence; callers enumerate it once with
            // ToList.
            return fAsToAttachPath.Select(fapath => FaMarkerInfo.IsFaMarkerFile(fapath) ? new FileInfo(fapath).DirectoryName : fapath);
        }

        /// <summary>
        /// Detaches a database that the manager knows by name. A running database is stopped first
        /// so that it is not detached while started.
        /// </summary>
        private void RunDetachDatabaseCommand(PipeCommand command)
        {
            EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var dbName);
            // resetDatabaseId is optional. A missing value leaves the string null, which
            // bool.TryParse rejects.
            command.Args.TryGetValue("resetDatabaseId", out var resetDatabaseId);

            if (!_databaseManager.GetDatabaseStates().TryGetValue(dbName, out var dbState))
            {
                throw new ApplicationException(string.Format("Database [{0}] not found", dbName));
            }

            if (dbState == DatabaseState.Started)
            {
                _databaseManager.StopDatabase(dbName);
            }

            // Only text that parses as true, compared case-insensitively, resets the id. A missing
            // or unparsable value means false.
            var resetDbId = bool.TryParse(resetDatabaseId, out var reset) && reset;
            _databaseManager.DetachDatabase(dbName, resetDbId);
            _pipeAdminServer.SendToAdminClient("Database detachment completed successfully");
        }

        /// <summary>
        /// Hands the cleanup to the long-running process runner. Completion and error text go to
        /// the client, and progress goes only to the log.
        /// </summary>
        private void RunCleanupFaCommand(PipeCommand command)
        {
            EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var dbName);
            EnsureHaveParameter(command, "destination", "Destination folder is not specified", out var dstPath);
            _longRunningProcesses.DoCleanup(dbName, dstPath, completeMessage => { _pipeAdminServer.SendToAdminClient(completeMessage); }, errorMessage => { _pipeAdminServer.SendToAdminClient(errorMessage); }, progressMessage => { Logger.Info(progressMessage); });
        }

        /// <summary>
        /// Uses the same callback pattern as cleanup, but without a destination argument.
        /// </summary>
        private void RunVerifyFaCommand(PipeCommand command)
        {
            EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var dbName);
            _longRunningProcesses.DoVerifyFileArchive(dbName, completeMessage => _pipeAdminServer.SendToAdminClient(completeMessage),
                errorMessage => _pipeAdminServer.SendToAdminClient(errorMessage),
                progressMessage => Logger.Info(progressMessage)
            );
        }

        /// <summary>
        /// Lists the database's archives in container order, numbered from 1. Each line combines
        /// the container's id and root folder with the name and writable flag from the logic
        /// layer's archive info.
        /// </summary>
        private async Task GetFaInfoCommandAsync(PipeCommand command)
        {
            EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var dbName);
            var dbFileArchives = (IFileArchivesContainer)_databaseManager.GetDatabase(dbName).FileArchive;
            var dbFaList = dbFileArchives.Archives.ToList();
            var logicFaList = await GetFAListFromLogicOnlineAsync(dbName);

            var sb = new StringBuilder();
            for (var i = 0; i < dbFaList.Count; ++i)
            {
                // First throws if the logic list has no entry for a container archive. That
                // exception's message is what the client then receives.
                var faInfo = logicFaList.First(fai => fai.Id.Equals(dbFaList[i].Id));
                sb.AppendLine($"{i + 1} {dbFaList[i].Id}, Name: [{faInfo.Name}], Writable: {faInfo.IsWritable}, folder: {dbFaList[i].RootFolder}");
            }

            _pipeAdminServer.SendToAdminClient(sb.ToString());
        }

        /// <summary>
        /// Adds a folder-backed file archive under a newly generated id. The container must first
        /// agree that the id and destination path are not already in use.
        /// </summary>
        private async Task AddFaToDatabaseCommandAsync(PipeCommand command)
        {
            EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var dbName);
            EnsureHaveParameter(command, "filearchivename", "File archive name is not specified", out var faName);
            EnsureHaveParameter(command, "destination", "Destination folder is not specified", out var dstPath);
            
            var faId = Guid.NewGuid();
            var fileArchiveContainer = GetFAContainer(dbName);
            if (!fileArchiveContainer.CanAddFileArchive(faId, dstPath))
            {
                throw new ApplicationException("File Archive with such name or folder is already present in the database");
            }

            await fileArchiveContainer.AddFileArchiveAsync(faId, new FileArchiveRecord(dstPath), faName);
            _pipeAdminServer.SendToAdminClient($"File archive is added with the id: {faId}");
        }

        /// <summary>
        /// Adds an S3-backed file archive. The URL, keys, temporary folder, virtual-hosted flag and
        /// region are turned into a record by ParseS3String, and the record's Path is used for the
        /// duplicate check.
        /// </summary>
        private async Task AddFaS3ToDatabaseCommandAsync(PipeCommand command)
        {
            EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var dbName);
            EnsureHaveParameter(command, "filearchivename", "File archive name is not specified", out var faName);
            EnsureHaveParameter(command, "urlfilearchive", "Url for s3 is not specified", out var uri);
            EnsureHaveParameter(command, "accesskeyfilearchive", "Access key id is not specified", out var accessKey);
            EnsureHaveParameter(command, "privatekeyfilearchive", "Secret access key is not specified", out var privateKey);
            EnsureHaveParameter(command, "temporaryFolder", "Temporary folder is not specified", out var temporaryFolder);
            EnsureHaveParameter(command, "isVirtualHosted", "Temporary folder is not specified", out var isVirtualHostedString);
            EnsureHaveParameter(command, "region", "Temporary folder is not specified", out var region);

            // Only text that parses as true enables virtual-hosted addressing. Any other value
            // means false.
            var isVirtualHosted =
                bool.TryParse(isVirtualHostedString, out var isVirtualHostedBool) && isVirtualHostedBool;

            var s3Record = uri.ParseS3String(isVirtualHosted, accessKey, privateKey, temporaryFolder, region);
            var faId = Guid.NewGuid();
            var fileArchiveContainer = GetFAContainer(dbName);
            if (!fileArchiveContainer.CanAddFileArchive(faId, s3Record.Path))
            {
                throw new ApplicationException("File Archive with such name or folder is already present in the database");
            }

            await fileArchiveContainer.AddFileArchiveAsync(faId, s3Record, faName);
            _pipeAdminServer.SendToAdminClient($"File archive is added with the id: {faId}");
        }

        /// <summary>
        /// Deletes a file archive found by name, ignoring case. It must pass two checks: the
        /// container must allow the deletion, and the logic layer must not report a positive
        /// capacity for the archive.
        /// </summary>
        private async Task DeleteFaFromDatabaseCommandAsync(PipeCommand command)
        {
            EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var dbName);
            EnsureHaveParameter(command, "filearchivename", "File archive name is not specified", out var faName);

            var logic = new DatabaseLogicFactory(_dbConfig).Create(_databaseManager.GetDatabase(dbName));
            var faList = await logic.GetFileArchivesInfoAsync();
            var fa = faList.FirstOrDefault(fai => fai.Name.Equals(faName, StringComparison.InvariantCultureIgnoreCase));
            if (fa == null)
            {
                throw new ApplicationException("File archive with such name is not found in the database");
            }

            var fileArchiveContainer = GetFAContainer(dbName);
            if (!fileArchiveContainer.CanDeleteArchive(fa.Id))
            {
                throw new ApplicationException(string.Format("File archive [{0}] can not be deleted from the database (it might be writable or not empty)", faName));
            }

            var faCapacity = await logic.FileArchiveCapacityAsync();
            // An archive with no capacity entry gets -1, which passes the check below. For
            // example, 0 or a missing entry allows the delete, while 5 blocks it.
            var capacity = faCapacity.TryGetValue(fa.Id, out var cap) ? cap : -1;
            if (capacity > 0)
            {
                throw new ApplicationException(string.Format("File archive [{0}] can not be deleted from the database (it might be writable or not empty)", faName));
            }

            await fileArchiveContainer.DeleteFileArchiveAsync(fa.Id);
            _pipeAdminServer.SendToAdminClient($"File archive [{fa.Name}] ({fa.Id}) is deleted from the database.");
        }

        /// <summary>
        /// Looks the archive up by name, ignoring case, in the logic layer's list. The container
        /// then makes it writable by its id.
        /// </summary>
        private async Task SetFaWritableCommandAsync(PipeCommand command)
        {
            EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var dbName);
            EnsureHaveParameter(command, "filearchivename", "File archive name is not specified", out var faName);
            var faFullInfo = await GetFAListFromLogicOnlineAsync(dbName);
            var fa = faFullInfo.FirstOrDefault(fai => fai.Name.Equals(faName, StringComparison.InvariantCultureIgnoreCase));
            if (fa == null)
            {
                throw new ApplicationException("File archive with such name is not found in the database");
            }

            await GetFAContainer(dbName).SetWritableAsync(fa.Id);
            _pipeAdminServer.SendToAdminClient($"File archive [{faName}] has been set writable");
        }

        /// <summary>
        /// Runs a migration analysis over a date range. When datefrom is missing it defaults to a
        /// fixed start date, and when dateto is missing it defaults to today. Both defaults are
        /// formatted as short date strings in the current culture.
        /// </summary>
        private async Task RunMigrationAnalysisCommandAsync(PipeCommand command)
        {
            EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var dbName);
            EnsureHaveParameter(command, "sourcefilearchive", "Source file archive is not specified", out var sourceFilearchive);
            EnsureHaveParameter(command, "documentversion", "Document version is not specified", out var docVersion);
            if (!command.Args.TryGetValue("datefrom", out var dateFrom))
            {
                dateFrom = new DateTime(2012, 1, 1).ToShortDateString();
            }

            if (!command.Args.TryGetValue("dateto", out var dateTo))
            {
                dateTo = DateTime.Now.ToShortDateString();
            }

            Guid parentId = Guid.Empty;
            // parentId is optional. A value that is not a valid Guid makes Guid.Parse throw
            // FormatException, which ProcessCommand reports.
            if (command.Args.TryGetValue("parentId", out var parentIdString))
            {
                parentId = Guid.Parse(parentIdString);
            }

            // A missing filemask stays null and is passed on as null.
            command.Args.TryGetValue("filemask", out var filemask);
            await _longRunningProcesses.DoMigrationAnalysisAsync(dbName, sourceFilearchive, docVersion, dateFrom, dateTo, filemask, parentId, successMessage => _pipeAdminServer.SendToAdminClient(successMessage), errorMessage => _pipeAdminServer.SendToAdminClient(errorMessage), progressMessage => Logger.Info(progressMessage));
        }

        /// <summary>
        /// Uses the same argument handling as the analysis command, and also requires a destination
        /// archive to migrate into.
        /// </summary>
        private async Task RunMigrationCommandAsync(PipeCommand command)
        {
            EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var dbName);
            EnsureHaveParameter(command, "sourcefilearchive", "Source file archive is not specified", out var sourceFilearchive);
            EnsureHaveParameter(command, "destfilearchive", "Destination file archive is not specified", out var destFileArchive);
            EnsureHaveParameter(command, "documentversion", "Document version is not specified", out var docVersion);
            if (!command.Args.TryGetValue("datefrom", out var dateFrom))
            {
                dateFrom = new DateTime(2012, 1, 1).ToShortDateString();
            }

            if (!command.Args.TryGetValue("dateto", out var dateTo))
            {
                dateTo = DateTime.Now.ToShortDateString();
            }

            Guid parentId = Guid.Empty;
            if (command.Args.TryGetValue("parentId", out var parentIdString))
            {
                parentId = Guid.Parse(parentIdString);
            }

            command.Args.TryGetValue("filemask", out var filemask);

            await _longRunningProcesses.DoMigrationAsync(dbName, sourceFilearchive, destFileArchive, docVersion, dateFrom, dateTo, filemask, parentId, successMessage => _pipeAdminServer.SendToAdminClient(successMessage), errorMessage => _pipeAdminServer.SendToAdminClient(errorMessage), progressMessage => Logger.Info(progressMessage));
        }

        /// <summary>
        /// Reports the assembly version of the running server.
        /// </summary>
        private void RunVersionCommand(PipeCommand command)
        {
            var message = $"Pilot-Server version is: {Assembly.GetExecutingAssembly().GetName().Version}";
            _pipeAdminServer.SendToAdminClient(message);
        }

        /// <summary>
        /// Builds a fixed-width table of the registered databases. Each name is right-aligned in 30
        /// characters, followed by the database id and the archive count left-aligned in 3
        /// characters. For example, "db1" is padded with 27 leading spaces.
        /// </summary>
        private void ListDatabasesCommand(PipeCommand command)
        {
            var dbNames = _databaseManager.GetDatabaseNames();
            var sb = new StringBuilder("Database Name                   Guid                                  File Archives Count").AppendLine();
            sb.Append("-------------------------------------------------------------------------------------------").AppendLine();
            const string faCountNone = "n/a";
            foreach (var dbName in dbNames)
            {
                string faCount;
                try
                {
                    var db = _databaseManager.GetDatabase(dbName);
                    var dbFa = (IFileArchivesContainer)db.FileArchive;
                    faCount = $"{dbName,30}  {db.DatabaseId}  {dbFa.Archives.Count(),-3}";
                }
                catch
                {
                    faCount = $"{dbName,30}  {"n/a",-36}  {faCountNone,-3}";
                }

                sb.Append(faCount).AppendLine();
            }
            _pipeAdminServer.SendToAdminClient(sb.ToString());
        }

        /// <summary>
        /// Saves RabbitMQ connection settings. All four values are required, and the port must be
        /// an integer, because int.Parse throws FormatException for anything else.
        /// </summary>
        private void SetRabbitMqConnectionCommand(PipeCommand command)
        {
            EnsureHaveParameter(command, "hostname", "Missed set RabbitMQ connection params", out var host);
            EnsureHaveParameter(command, "port", "Missed set RabbitMQ connection params", out var port);
            EnsureHaveParameter(command, "username", "Missed set RabbitMQ connection params", out var username);
            EnsureHaveParameter(command, "password", "Missed set RabbitMQ connection params", out var password);

            _dbConfig.SetRabbitMq(host, int.Parse(port), username, password, true);
            _pipeAdminServer.SendToAdminClient("Success");
        }
        
        /// <summary>
        /// Removes the stored RabbitMQ settings. This command takes no arguments.
        /// </summary>
        private void DeleteRabbitMqConnectionCommand(PipeCommand command)
        {
            _dbConfig.DeleteRabbitMq(true);
            _pipeAdminServer.SendToAdminClient("Success");
        }

        /// <summary>
        /// Checks only that the key is present, so an empty value passes. On success val holds the
        /// argument text.
        /// </summary>
        private static void EnsureHaveParameter(PipeCommand command, string tag, string error, out string val)
        {
            if (!command.Args.TryGetValue(tag, out val))
            {
                throw new ApplicationException(error);
            }
        }

        /// <summary>
        /// Reads filearchivepath1, filearchivepath2 and so on until the first number that is
        /// missing. If filearchivepath2 is absent, filearchivepath3 and later keys are ignored.
        /// With no filearchivepath1 at all, the list is empty.
        /// </summary>
        private List<string> ExtractFileArchivePaths(PipeCommand command)
        {
            var paths = new List<string>();
            int cnt = 1;
            bool ok;
            do
            {
                ok = command.Args.TryGetValue("filearchivepath" + cnt++, out string faPath);
                if (ok)
                {
                    paths.Add(faPath);
                }
            } while (ok);

            return paths;
        }

        /// <summary>
        /// Requires the database to be registered with the manager, because the logic object is
        /// created from the live database instance.
        /// </summary>
        private async Task<IEnumerable<DFileArchiveRecordData>> GetFAListFromLogicOnlineAsync(string databaseName)
        {
            return await new DatabaseLogicFactory(_dbConfig)
                .Create(_databaseManager.GetDatabase(databaseName))
                .GetFileArchivesInfoAsync();
        }

        /// <summary>
        /// Opens the database file together with the journal file whose name is derived from the
        /// same path. Both are disposed once the archive count has been read.
        /// </summary>
        private async Task<int> GetFAListCountFromStorageOfflineAsync(string databasePath)
        {
            using var db = new ServerStorageReader(databasePath,
                new JournalStorageReader(DatabaseSettings.GetJournalDatabaseFilename(databasePath), true));

            return (await db.GetFileArchivesAsync()).Count;
        }

        /// <summary>
        /// Runs in two stages. A short-lived connection reads the database schema through
        /// LoadSchema. A data source is then built with that schema as the search path, so the
        /// storage reader's queries resolve in it.
        /// </summary>
        private async Task<int> GetFAListCountFromStoragePgAsync(string connectionString)
        {
            string databaseSchema;

            using (var pgConnection = new NpgsqlConnection(connectionString))
            {
                // The connection is closed by the using block before the data source is built, so
                // it is used only to discover the schema.
                await pgConnection.OpenAsync();
                var loader = new LoadSchema(pgConnection);
                databaseSchema = loader.Load();
            }

            // For server connectin we have to specify schema
            var dataSourceBuilder = new NpgsqlDataSourceBuilder(connectionString);
            dataSourceBuilder.ConnectionStringBuilder.SearchPath = databaseSchema;
            var dataSource = dataSourceBuilder.Build();

            using var db = new ServerStorageReaderPg(dataSource);
            return (await db.GetFileArchivesAsync()).Count;
        }
        
        /// <summary>
        /// Because of the as cast, the result is null when the database's FileArchive object does
        /// not implement IFileArchiveManagement.
        /// </summary>
        private IFileArchiveManagement GetFAContainer(string databaseName)
        {
            return _databaseManager.GetDatabase(databaseName).FileArchive as IFileArchiveManagement;
        }
    }
}
