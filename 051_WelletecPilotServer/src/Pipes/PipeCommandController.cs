/*
 * Receives administrative commands from a named-pipe admin server and runs each one against the
 * server's database, file-archive, configuration and messaging setup, replying to the admin client
 * with plain text. Start hands this controller to the pipe server, which then calls ProcessCommand
 * for each incoming command. ProcessCommand picks a handler by the command's long or short name.
 * Each handler reads its arguments from the command's Args dictionary through EnsureHaveParameter,
 * which throws when a required key is absent. Any exception a handler throws ends up in one catch
 * that sends only the exception message back to the client. Backup, cleanup, verification and
 * migration work is passed to the long-running-process service, with callbacks that relay
 * completion and error text to the client and write progress text to the log.
 */
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Extensions;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Core;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.JsonConverter;
using Welletec.Pilot.Pipes;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Journal.DAL;
using log4net;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Welletec.Pilot.Server.Pipes
{
	internal class PipeCommandController : IPipeCommandController
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(PipeCommandController));
		private readonly IBackupLongRunningProcesses _longRunningProcesses;
		private readonly IPipeAdminServer _pipeAdminServer;
		private readonly IDatabaseManager _databaseManager;
		private readonly IDatabasesConfiguration _dbConfig;
		/// <summary>
		/// Optional dependency, null when the constructor is called without it; later uses go
		/// through a null-conditional access or are passed on as they are.
		/// </summary>
		private readonly Welletec.Pilot.RedisConnector.IRedisEventsManager _redisEventsManager;
		private readonly Welletec.Pilot.RedisConnector.IRedisDatabaseManagerFactory _redisDatabaseManagerFactory;

		/// <summary>
		/// The two Redis dependencies default to null, so the controller can be built without
		/// Redis.
		/// </summary>
		public PipeCommandController(IBackupLongRunningProcesses longRunningProcesses, IPipeAdminServer pipeAdminServer, 
			IDatabaseManager databaseManager, IDatabasesConfiguration dbConfig, 
			Welletec.Pilot.RedisConnector.IRedisEventsManager redisEventsManager = null,
			Welletec.Pilot.RedisConnector.IRedisDatabaseManagerFactory redisDatabaseManagerFactory = null)
		{
			_longRunningProcesses = longRunningProcesses;
			_pipeAdminServer = pipeAdminServer;
			_databaseManager = databaseManager;
			_dbConfig = dbConfig;
			_redisEventsManager = redisEventsManager;
			_redisDatabaseManagerFactory = redisDatabaseManagerFactory;
		}

		public void Dispose()
		{
			// Only the pipe server is disposed here; the other dependencies are injected and not
			// released by this class.
			_pipeAdminServer?.Dispose();
		}

		public void Start()
		{
			// Passing this controller makes it the callback target, so commands received on the
			// pipe arrive at ProcessCommand.
			_pipeAdminServer.Start(this);
		}

		/// <summary>
		/// Dispatches on the exact, case-sensitive command name, where each long and short form map
		/// to the same handler. A name matching no case falls through the switch, and the client
		/// gets no reply.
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

					case "--attach":
					case "-at":
						// Async handlers are awaited synchronously with GetAwaiter().GetResult(),
						// which rethrows the handler's own exception rather than an
						// AggregateException, so the catch below sends that exception's message.
						RunAttachDatabaseCommandAsync(command).GetAwaiter().GetResult();
						break;
					case "--attachpg":
					case "-atpg":
						RunAttachPgDatabaseCommandAsync(command).GetAwaiter().GetResult();
						break;
					case "--detach":
					case "-de":
						RunDetachDatabaseCommand(command);
						break;
					case "--famigrate":
					case "-fam":
						RunMigrationCommandAsync(command).GetAwaiter().GetResult();
						break;

					case "--famigrateanalysis":
					case "-fama":
						RunMigrationAnalysisCommandAsync(command).GetAwaiter().GetResult();
						break;

					case "--facleanup":
					case "-fac":
						RunCleanupFaCommand(command);
						break;

					case "--faverify":
					case "-fav":
						RunVerifyFaCommand(command);
						break;

					case "--fainfo":
					case "-fai":
						GetFaInfoCommandAsync(command).GetAwaiter().GetResult();
						break;
					case "--faadd":
					case "-faa":
						AddFaToDatabaseCommandAsync(command).GetAwaiter().GetResult();
						break;
					case "--faadds3":
					case "-faas3":
						AddFaS3ToDatabaseCommandAsync(command).GetAwaiter().GetResult();
						break;
					case "--fadelete":
					case "-fad":
						DeleteFaFromDatabaseCommandAsync(command).GetAwaiter().GetResult();
						break;
					case "--fawritable":
					case "-faw":
						SetFaWritableCommandAsync(command).GetAwaiter().GetResult();
						break;

					case "--admin":
					case "-a":
						AddAdministratorCommand(command);
						break;
					case "-wc":
					case "--writeconfiguration":
						WriteConfigurationCommand(command);
						break;
					case "--readconfiguration":
					case "-rc":
						ReadConfigurationCommand(command);
						break;
					case "--rabbitmq":
					case "-rmq":
						SetRabbitMqConnectionCommand(command);
						break;
					case "--deleterabbitmq":
					case "-drmq":
						DeleteRabbitMqConnectionCommand(command);
						break;
				}
			}
			catch (Exception e)
			{
				// Only the message is sent back, without type or stack trace; a handler that has
				// already sent "Success" before throwing is not affected, because every handler
				// sends its reply last.
				_pipeAdminServer.SendToAdminClient(e.Message);
			}
		}

		/// <summary>
		/// Replaces the contents of the configuration database with an XML file. This only works on
		/// a clustered setup, where the configuration is a DatabasesConfigurationScale.
		/// </summary>
		private void WriteConfigurationCommand(PipeCommand command)
		{
			// The parameter check runs before the clustering check, so a missing file name is
			// reported even on a non-clustered server.
			EnsureHaveParameter(command, "configfile", "Configuration file is not specified", out var configFile);
			if (!(_dbConfig is DatabasesConfigurationScale scale)) throw new ApplicationException("Pilot-Server is not clustered.");
			var ser = new XmlSerializer(typeof(Core.Configuration));
			using (var sr = new StreamReader(configFile))
			{
				// XmlSerializer throws InvalidOperationException on malformed XML, and that
				// exception's message reaches the client through ProcessCommand.
				var configurations = (Core.Configuration)ser.Deserialize(sr);
				ConfigurationDatabaseWriter.UpdateConfigDb(scale.ConfigDbConnector, configurations);
			}
			_pipeAdminServer.SendToAdminClient("Success");
		}

		/// <summary>
		/// Exports the stored configuration string to a file, the reverse of
		/// WriteConfigurationCommand.
		/// </summary>
		private void ReadConfigurationCommand(PipeCommand command)
		{
			EnsureHaveParameter(command, "configfile", "Configuration file is not specified", out var configFile);
			if (!(_dbConfig is DatabasesConfigurationScale scale)) throw new ApplicationException("Pilot-Server is not clustered.");
			var conf = scale.ConfigDbConnector.ReadConfigString(SettingsKind.Config);
			// File.WriteAllText creates the file or overwrites an existing file completely.
			File.WriteAllText(configFile, conf);
			_pipeAdminServer.SendToAdminClient("Success");
		}

		/// <summary>
		/// Creates a full-access administrator with a new Guid, a fixed display name and empty
		/// strings for all other profile fields.
		/// </summary>
		private void AddAdministratorCommand(PipeCommand command)
		{
			EnsureHaveParameter(command, "adminlogin", "Login is not specified", out var login);
			EnsureHaveParameter(command, "adminpassword", "Password is not specified", out var password);
			// The clustered configuration type is checked first and uses the PostgreSQL-backed
			// admin store, which also takes the Redis events manager and the configuration
			// database connector.
			if (_dbConfig is DatabasesConfigurationScale)
			{
				using (var adminConfiguration = new ServerAdminConfigurationPg(_dbConfig, _redisEventsManager, _dbConfig.ConfigDbConnector))
					adminConfiguration.CreateAdministrator(Guid.NewGuid(), login, "Server Administrator", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, password, AdminAccess.Full);
			}
			else if (_dbConfig is DatabasesConfiguration)
			{
				using (var adminConfiguration = new ServerAdminConfiguration(_dbConfig))
					adminConfiguration.CreateAdministrator(Guid.NewGuid(), login, "Server Administrator", string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, password, AdminAccess.Full);
			}
			_pipeAdminServer.SendToAdminClient("Success");
		}

		/// <summary>
		/// Makes a safety backup before compressing, and compresses only in the backup's success
		/// callback. If the backup fails, the error callback runs instead and compression never
		/// starts.
		/// </summary>
		private void RunCompressCommand(PipeCommand command)
		{
			EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var databaseName);
			// The suffix appends the local time in yyyy-MM-dd_HH-mm-ss form, so repeated
			// compressions of the same database get distinct backup destinations, down to the
			// second.
			var destination = _longRunningProcesses.ComposeBackupDestination(databaseName, $".backupBeforeCompress{DateTime.Now:yyyy-MM-dd_HH-mm-ss}");
			_longRunningProcesses.DoBackup(databaseName, destination, () =>
			{
				// The callback has its own try/catch because it may run outside ProcessCommand's
				// try block, so a compression failure is still reported to the client.
				try
				{
					_databaseManager.CompressDatabase(databaseName);
					_pipeAdminServer.SendToAdminClient("Compress completed");
				}
				catch (Exception e)
				{
					_pipeAdminServer.SendToAdminClient(e.Message);
				}
			}, errorMessage =>
			{
				_pipeAdminServer.SendToAdminClient(errorMessage);
			}, backupMessages: true, backupJournal: true);
		}

		/// <summary>
		/// Unlike the pre-compress backup, this one passes backupJournal: false, so the journal is
		/// left out; messages are included in both.
		/// </summary>
		private void RunBackupCommand(PipeCommand command)
		{
			EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var databaseName);
			EnsureHaveParameter(command, "destination", "Destination folder is not specified", out var destination);

			_longRunningProcesses.DoBackup(databaseName, destination, () =>
			{
				_pipeAdminServer.SendToAdminClient("Backup completed");
			}, errorMessage =>
			{
				_pipeAdminServer.SendToAdminClient(errorMessage);
			}, backupMessages: true, backupJournal: false);

		}
		/// <summary>
		/// Registers an existing PostgreSQL database. The steps are: validate the arguments, bring
		/// the storage up to date with the updater, count its file archives, check the supplied
		/// archive paths against that count, then add the database.
		/// </summary>
		private async Task RunAttachPgDatabaseCommandAsync(PipeCommand command)
		{
			EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var databaseName);
			EnsureHaveParameter(command, "pgDatabaseConnectionString", "Database connection string is not specified", out var databaseConnectionString);
			// Only the presence of the first path is checked here, and the value is discarded;
			// ExtractFileArchivePaths gathers all numbered paths later.
			EnsureHaveParameter(command, "filearchivepath1", "At least one file archive path must be provided", out _);
			EnsureHaveParameter(command, "indexPath", "Database index path is not specified", out var indexPath);

			if (_dbConfig.GetDatabaseId(databaseName) != Guid.Empty)
				throw new ApplicationException("Database with such name " + databaseName + " is already registered");

			// EnsureHaveParameter accepts an empty value, so this extra check is what rejects an
			// empty connection string.
			if (string.IsNullOrEmpty(databaseConnectionString)) throw new ApplicationException("connection string is empty");

			var pgConnectionString = new Core.PgConnectionString { ConnectionString = databaseConnectionString };
			var data = new PgConnectionData()
			{
				DatabaseName = databaseName,
				PgConnectionString = pgConnectionString
			};

			// The updater is prepared and updated before the archive count is read, so
			// GetFAListCountFromStoragePgAsync reads storage that has been through PrepareDatabase
			// and Update.
			using (var updater = ServerStorageFactory.GetDatabaseUpdater(data, null, _redisEventsManager?.NodeId, _redisDatabaseManagerFactory))
			{
				if (updater == null) throw new ApplicationException("Failed to create database updater");
				updater.PrepareDatabase();
				updater.Update(Guid.NewGuid(), int.MaxValue);
			}

			var fasInDatabaseCount = await GetFAListCountFromStoragePgAsync(databaseConnectionString);

			var faFolders = AttachFas(command, fasInDatabaseCount);

			_databaseManager.AddDatabase(databaseName, databaseConnectionString, faFolders.Select(x => new FileArchiveRecord(x)).ToList(), indexPath);

			_pipeAdminServer.SendToAdminClient("Database attachment completed successfully");
		}

		/// <summary>
		/// SQLite-style attach by file path: the database file must exist, and the archive count is
		/// read offline from the file before registration. No index path is passed.
		/// </summary>
		private async Task RunAttachDatabaseCommandAsync(PipeCommand command)
		{
			EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var databaseName);
			EnsureHaveParameter(command, "databasePath", "Database path is not specified", out var databasePath);
			EnsureHaveParameter(command, "filearchivepath1", "At least one file archive path must be provided", out _);


			if (_dbConfig.GetDatabaseId(databaseName) != Guid.Empty)
				throw new ApplicationException("Database with such name " + databaseName + " is already registered");

			if (!File.Exists(databasePath))
				throw new ApplicationException("Database path " + databasePath + " does not exist");

			var fasInDatabaseCount = await GetFAListCountFromStorageOfflineAsync(databasePath);

			var faFolders = AttachFas(command, fasInDatabaseCount);

			_databaseManager.AddDatabase(databaseName, databasePath, faFolders.Select(x=> new FileArchiveRecord(x)).ToList(), null);

			_pipeAdminServer.SendToAdminClient("Database attachment completed successfully");
		}

		/// <summary>
		/// Checks the numbered archive paths against the archive count stored in the database and
		/// returns one folder per path. A count of zero is treated as the old format, which
		/// requires exactly one path, either a folder or a marker file. A non-zero count requires
		/// exactly that many paths, and each must be a marker file. Example: stored count 2 with
		/// paths a\x and b\y, both marker files, gives folders a and b; count 2 with three paths
		/// throws.
		/// </summary>
		private IEnumerable<string> AttachFas(PipeCommand command, int fasInDatabaseCount)
		{
			var filearchivepaths = ExtractFileArchivePaths(command);

			var filAmount = fasInDatabaseCount == 0;
			if (!filAmount && fasInDatabaseCount != filearchivepaths.Count)
				throw new ApplicationException($"Number of FA [{filearchivepaths.Count}] in the parameters list does not coincide with that count [{fasInDatabaseCount}] in the database mediator table");

			if (filAmount && filearchivepaths.Count != 1)
				throw new ApplicationException($"Number of FA [{filearchivepaths.Count}] in the parameters list does not equal to 1 for databases in the old format");

			foreach (var filearchivepath in filearchivepaths)
			{
				// A path recognised as a marker must exist as a file, and any other path must
				// exist as a directory.
				var isMarker = FaMarkerInfo.IsFaMarkerFile(filearchivepath);
				if (isMarker && !File.Exists(filearchivepath))
					throw new ApplicationException("File archive marker file " + filearchivepath + " does not exist");

				if (!isMarker && !Directory.Exists(filearchivepath))
					throw new ApplicationException("File archive folder " + filearchivepath + " does not exist");

				if (!filAmount && !isMarker)
					throw new ApplicationException("If attach db in new format, parameters should contain path to marker file. " + filearchivepath + " - not marker file path");
			}

			// Each marker file is replaced by its containing directory, and folder paths pass
			// through unchanged. The Select is lazy and only runs when the caller enumerates it.
			var faFolders = filearchivepaths
				.Select(fapath =>
					FaMarkerInfo.IsFaMarkerFile(fapath) ?
						new FileInfo(fapath).DirectoryName :
						fapath);
			return faFolders;
		}


		private void RunDetachDatabaseCommand(PipeCommand command)
		{
			EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var databaseName);
			// resetDatabaseId is optional. If it is missing, the value is null and
			// Boolean.TryParse fails, so the reset flag is false; only "true" in any letter case
			// turns it on.
			command.Args.TryGetValue("resetDatabaseId", out var resetDatabaseId);

			var databases = _databaseManager.GetDatabaseStates();
			if (!databases.TryGetValue(databaseName, out var state))
				throw new ApplicationException($"Database [{databaseName}] not found");

			// A launched database is stopped before detaching; databases in any other state are
			// detached directly.
			if (state == DatabaseState.Launched)
			{
				_databaseManager.StopDatabase(databaseName);
			}
			_databaseManager.DetachDatabase(databaseName, Boolean.TryParse(resetDatabaseId, out var result) ? result : false);

			_pipeAdminServer.SendToAdminClient("Database detachment completed successfully");
		}

		/// <summary>
		/// Cleanup needs a destination folder, and progress lines go only to the log, not to the
		/// admin client.
		/// </summary>
		private void RunCleanupFaCommand(PipeCommand command)
		{
			EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var databaseName);
			EnsureHaveParameter(command, "destination", "Destination folder is not specified", out var destination);
			_longRunningProcesses.DoCleanup(databaseName, destination, completeMessage =>
			{
				_pipeAdminServer.SendToAdminClient(completeMessage);
			},
			errorMessage =>
			{
				_pipeAdminServer.SendToAdminClient(errorMessage);
			},
			progressMessage => { Logger.Info(progressMessage); });
		}

		private void RunVerifyFaCommand(PipeCommand command)
		{
			EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var databaseName);
			_longRunningProcesses.DoVerifyFileArchive(databaseName, completeMessage =>
			{
				_pipeAdminServer.SendToAdminClient(completeMessage);
			},
			errorMessage =>
			{
				_pipeAdminServer.SendToAdminClient(errorMessage);
			},
			progressMessage => { Logger.Info(progressMessage); });
		}

		/// <summary>
		/// Lists the container's archives numbered from 1 in container order, joining each one by
		/// Id with the name and writable flag reported by the database logic.
		/// </summary>
		private async Task GetFaInfoCommandAsync(PipeCommand command)
		{
			EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var databaseName);
			var fa = (IFileArchivesContainer)_databaseManager.GetDatabase(databaseName).FileArchive;
			var archives = fa.Archives.ToList();
			var faInfos = await GetFAListFromLogicOnlineAsync(databaseName);

			var result = new StringBuilder();
			for (int i = 0; i < archives.Count; i++)
			{
				// First throws InvalidOperationException when the logic reports no entry for a
				// container archive id, and the client then receives that message instead of the
				// list.
				var faInfo = faInfos.First(fai => fai.Id.Equals(archives[i].Id));
				result.AppendLine($"{i + 1} {archives[i].Id}, Name: [{faInfo.Name}], Writable: {faInfo.IsWritable}, folder: {archives[i].RootFolder}");
			}
			_pipeAdminServer.SendToAdminClient(result.ToString());
		}

		/// <summary>
		/// Adds a local-folder archive under a fresh Guid. The folder comes from the "destination"
		/// argument, and the container must accept the id and folder before the add.
		/// </summary>
		private async Task AddFaToDatabaseCommandAsync(PipeCommand command)
		{
			EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var databaseName);
			EnsureHaveParameter(command, "filearchivename", "File archive name is not specified", out var faName);
			EnsureHaveParameter(command, "destination", "Destination folder is not specified", out var faFolder);
			var faId = Guid.NewGuid();

			var faConfig = GetFAContainer(databaseName);
			if (!faConfig.CanAddFileArchive(faId, faFolder)) throw new ApplicationException("File Archive with such name or folder is already present in the database");

			await faConfig.AddFileArchiveAsync(faId, new FileArchiveRecord(faFolder), faName);
			_pipeAdminServer.SendToAdminClient($"File archive is added with the id: {faId}");
		}

		private async Task AddFaS3ToDatabaseCommandAsync(PipeCommand command)
		{
			EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var databaseName);
			EnsureHaveParameter(command, "filearchivename", "File archive name is not specified", out var faName);
			EnsureHaveParameter(command, "urlfilearchive", "Url for s3 is not specified", out var url);
			EnsureHaveParameter(command, "accesskeyfilearchive", "Access key id is not specified", out var accessKeyId);
			EnsureHaveParameter(command, "privatekeyfilearchive", "Secret access key is not specified", out var secretAccessKey);
			EnsureHaveParameter(command, "temporaryFolder", "Temporary folder is not specified", out var tempFolder);
			// isVirtualHosted is required to be present, but any value that does not parse as a
			// boolean is treated as false.
			EnsureHaveParameter(command, "isVirtualHosted", "Virtual hosted flag is not specified", out var isVirtualHostedString);
			EnsureHaveParameter(command, "region", "Region is not specified", out var region);
			var isVirtualHosted = bool.TryParse(isVirtualHostedString, out var result) && result;

			// The S3 URL and credentials are turned into an archive record, and its Path is what
			// CanAddFileArchive checks for conflicts.
			var faRecord = url.ParseS3String(isVirtualHosted, accessKeyId, secretAccessKey, tempFolder, region);
			var faId = Guid.NewGuid();

			var faConfig = GetFAContainer(databaseName);
			if (!faConfig.CanAddFileArchive(faId, faRecord.Path)) throw new ApplicationException("File Archive with such name or folder is already present in the database");

			await faConfig.AddFileArchiveAsync(faId, faRecord, faName);
			_pipeAdminServer.SendToAdminClient($"File archive is added with the id: {faId}");
		}

		/// <summary>
		/// Deletes an archive found by its case-insensitive name, but only after two checks: the
		/// container must allow deletion, and the logic's capacity map must not report any entries
		/// for it.
		/// </summary>
		private async Task DeleteFaFromDatabaseCommandAsync(PipeCommand command)
		{
			EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var databaseName);
			EnsureHaveParameter(command, "filearchivename", "File archive name is not specified", out var faName);

			var logic = new DatabaseLogicFactory(_dbConfig).Create(_databaseManager.GetDatabase(databaseName));
			var faInfos = await logic.GetFileArchivesInfoAsync();
			var fa = faInfos.FirstOrDefault(fai => fai.Name.Equals(faName, StringComparison.InvariantCultureIgnoreCase));
			if (fa == null) throw new ApplicationException("File archive with such name is not found in the database");

			var faContainer = GetFAContainer(databaseName);
			if (!faContainer.CanDeleteArchive(fa.Id)) throw new ApplicationException($"File archive [{faName}] can not be deleted from the database (it might be writable or not empty)");

			var allEntries = await logic.FileArchiveCapacityAsync();
			// An archive missing from the capacity map gets -1, which passes the check below; only
			// a positive count blocks deletion.
			var entriesCount = allEntries.TryGetValue(fa.Id, out var facount) ? facount : -1;
			if (entriesCount > 0) throw new ApplicationException($"File archive [{faName}] can not be deleted from the database (it might be writable or not empty)");

			await faContainer.DeleteFileArchiveAsync(fa.Id);
			_pipeAdminServer.SendToAdminClient($"File archive [{fa.Name}] ({fa.Id}) is deleted from the database.");
		}

		/// <summary>
		/// The name is resolved to an id through the database logic, and the container then marks
		/// that id writable.
		/// </summary>
		private async Task SetFaWritableCommandAsync(PipeCommand command)
		{
			EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var databaseName);
			EnsureHaveParameter(command, "filearchivename", "File archive name is not specified", out var faName);

			var faInfos = await GetFAListFromLogicOnlineAsync(databaseName);

			var fa = faInfos.FirstOrDefault(fai => fai.Name.Equals(faName, StringComparison.InvariantCultureIgnoreCase));
			if (fa == null) throw new ApplicationException("File archive with such name is not found in the database");

			await GetFAContainer(databaseName).SetWritableAsync(fa.Id);
			_pipeAdminServer.SendToAdminClient($"File archive [{faName}] has been set writable");
		}

		/// <summary>
		/// Analysis takes the same inputs as migration except for the destination archive. Both
		/// handlers fill in the optional arguments the same way.
		/// </summary>
		private async Task RunMigrationAnalysisCommandAsync(PipeCommand command)
		{
			EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var databaseName);
			EnsureHaveParameter(command, "sourcefilearchive", "Source file archive is not specified", out var sourceFa);
			EnsureHaveParameter(command, "documentversion", "Document version is not specified", out var docVersion);

			// With no datefrom, a fixed earliest date is used. Both dates are passed on as strings
			// in the current culture's short date format.
			if (!command.Args.TryGetValue("datefrom", out string dateFrom))
				dateFrom = new DateTime(2012, 1, 1).ToShortDateString();

			if (!command.Args.TryGetValue("dateto", out string dateTo))
				dateTo = DateTime.Now.ToShortDateString();

			var parentId = Guid.Empty;
			// parentId defaults to Guid.Empty. A value that is present but malformed makes
			// Guid.Parse throw FormatException, which is reported to the client.
			if (command.Args.TryGetValue("parentId", out var parentIdStr))
				parentId = Guid.Parse(parentIdStr);

			// fileMask stays null when the argument is absent.
			command.Args.TryGetValue("filemask", out string fileMask);

			// The task is awaited, so ProcessCommand blocks until DoMigrationAnalysisAsync's task
			// completes.
			await _longRunningProcesses.DoMigrationAnalysisAsync(databaseName, sourceFa, docVersion, dateFrom, dateTo, fileMask, parentId,
				successMessage =>
				{
					_pipeAdminServer.SendToAdminClient(successMessage);
				},
				errorMessage =>
				{
					_pipeAdminServer.SendToAdminClient(errorMessage);
				},
				progressMessage => { Logger.Info(progressMessage); });
		}

		private async Task RunMigrationCommandAsync(PipeCommand command)
		{
			EnsureHaveParameter(command, "databaseName", "Database name is not specified", out var databaseName);
			EnsureHaveParameter(command, "sourcefilearchive", "Source file archive is not specified", out var sourceFa);
			EnsureHaveParameter(command, "destfilearchive", "Destination file archive is not specified", out var destFa);
			EnsureHaveParameter(command, "documentversion", "Document version is not specified", out var docVersion);

			// Same defaulting as the analysis handler: a fixed earliest date when datefrom is
			// absent, and the current local date when dateto is absent.
			if (!command.Args.TryGetValue("datefrom", out string dateFrom))
				dateFrom = new DateTime(2012, 1, 1).ToShortDateString();

			if (!command.Args.TryGetValue("dateto", out string dateTo))
				dateTo = DateTime.Now.ToShortDateString();

			var parentId = Guid.Empty;
			if (command.Args.TryGetValue("parentId", out var parentIdStr))
				parentId = Guid.Parse(parentIdStr);

			command.Args.TryGetValue("filemask", out string fileMask);

			await _longRunningProcesses.DoMigrationAsync(databaseName, sourceFa, destFa, docVersion, dateFrom, dateTo, fileMask, parentId,
				successMessage =>
				{
					_pipeAdminServer.SendToAdminClient(successMessage);
				},
				errorMessage =>
				{
					_pipeAdminServer.SendToAdminClient(errorMessage);
				},
				progressMessage => { Logger.Info(progressMessage); });
		}

		private void RunVersionCommand(PipeCommand command)
		{
			// Reports the version of the assembly that contains this controller.
			string serverInfo = $"{"Pilot-Server"} version is: {Assembly.GetExecutingAssembly().GetName().Version}";
			_pipeAdminServer.SendToAdminClient(serverInfo);
		}


		/// <summary>
		/// Builds a fixed-width table. Names are right-aligned in 30 characters, followed by the
		/// Guid in its default 36-character form and the archive count left-aligned in 3
		/// characters.
		/// </summary>
		private void ListDatabasesCommand(PipeCommand command)
		{
			var databaseNames = _databaseManager.GetDatabaseNames();
			var sb = new StringBuilder("Database Name                   Guid                                  File Archives Count").AppendLine();
			sb.Append("-------------------------------------------------------------------------------------------").AppendLine();
			foreach (var databaseName in databaseNames)
			{
				string line;
				try
				{
					var db = _databaseManager.GetDatabase(databaseName);
					var fa = (IFileArchivesContainer)db.FileArchive;
					line = $"{databaseName,30}  {db.DatabaseId}  {fa.Archives.Count(),-3}";
				}
				catch
				{
					line = $"{databaseName,30}  {"n/a",-36}  {"n/a",-3}";
				}
				sb.Append(line).AppendLine();
			}
			_pipeAdminServer.SendToAdminClient(sb.ToString());
		}

		/// <summary>
		/// All four connection parameters are required. Int32.Parse throws on a non-numeric port,
		/// so nothing is stored in that case.
		/// </summary>
		private void SetRabbitMqConnectionCommand(PipeCommand command)
		{
			EnsureHaveParameter(command, "hostname", "Missed set RabbitMQ connection params", out var hostname);
			EnsureHaveParameter(command, "port", "Missed set RabbitMQ connection params", out var port);
			EnsureHaveParameter(command, "username", "Missed set RabbitMQ connection params", out var username);
			EnsureHaveParameter(command, "password", "Missed set RabbitMQ connection params", out var password);

			_dbConfig.SetRabbitMq(hostname, Int32.Parse(port), username, password, true);
			_pipeAdminServer.SendToAdminClient("Success");
		}

		private void DeleteRabbitMqConnectionCommand(PipeCommand command)
		{
			_dbConfig.DeleteRabbitMq(true);
			_pipeAdminServer.SendToAdminClient("Success");
		}


		#region Utilities
		/// <summary>
		/// Checks presence only: an empty or blank value passes, and callers that need content
		/// check it themselves. The thrown message is what the client sees.
		/// </summary>
		private static void EnsureHaveParameter(PipeCommand command, string tag, string error, out string val)
		{
			if (!command.Args.TryGetValue(tag, out val))
				throw new ApplicationException(error);
		}

		/// <summary>
		/// Reads filearchivepath1, filearchivepath2, and so on, stopping at the first missing
		/// number. For example, keys 1, 2 and 4 give two paths, and a command without key 1 gives
		/// an empty list.
		/// </summary>
		private List<string> ExtractFileArchivePaths(PipeCommand command)
		{
			var filearchivepaths = new List<string>();
			var i = 1;
			bool ok;
			do
			{
				ok = command.Args.TryGetValue("filearchivepath" + i++, out var filearchivepath);
				if (ok)
					filearchivepaths.Add(filearchivepath);
			} while (ok);
			return filearchivepaths;
		}

		/// <summary>
		/// Asks the database logic of a registered, running database for its archive records.
		/// </summary>
		private async Task<IEnumerable<DFileArchiveRecordData>> GetFAListFromLogicOnlineAsync(string databaseName)
		{
			var logic = new DatabaseLogicFactory(_dbConfig).Create(_databaseManager.GetDatabase(databaseName));
			return await logic.GetFileArchivesInfoAsync();
		}

		private async Task<int> GetFAListCountFromStorageOfflineAsync(string databasePath)
		{
			// Opens the storage file together with its journal, whose file name is derived from
			// the database path, and counts the archive records without the database being
			// registered.
			using var db = new ServerStorageReader(databasePath, new JournalStorageReader(DatabaseSettings.GetJournalDatabaseFilename(databasePath), true));
			return (await db.GetFileArchivesAsync()).Count;
		}

		/// <summary>
		/// Uses a first connection only to load the schema name, then builds a data source whose
		/// search path is that schema, so the reader's unqualified table names resolve inside it.
		/// </summary>
		private async Task<int> GetFAListCountFromStoragePgAsync(string connectionString)
		{
			string schemaName;
			await using (var pgConnection = new NpgsqlConnection(connectionString))
			{
				await pgConnection.OpenAsync();
				schemaName = new LoadSchema(pgConnection).Load();
			}
			NpgsqlDataSourceBuilder builder = new(connectionString);
			builder.ConnectionStringBuilder.SearchPath = schemaName;
			var dataSource = builder.Build();
			using var db = new ServerStorageReaderPg(dataSource);
			return (await db.GetFileArchivesAsync()).Count;
		}

		/// <summary>
		/// Uses an as-cast, so it returns null when the database's FileArchive does not implement
		/// IFileArchiveManagement.
		/// </summary>
		private IFileArchiveManagement GetFAContainer(string databaseName)
		{
			return _databaseManager.GetDatabase(databaseName).FileArchive as IFileArchiveManagement;
		}
		#endregion
	}
}
