/*
 * Runs the server as a Unix daemon. It sets up logging, hooks unhandled-exception logging, and
 * lets command-line commands run and exit the process. Otherwise it picks one of three
 * configuration sources: the resolved default settings file when there are no arguments, an
 * existing file named by the first argument, or parsed startup parameters for a scalable setup
 * backed by a config database. In configure mode the scalable parameters are written to the config
 * database and Main returns without serving. Otherwise the service factory builds HTTP and pipe
 * servers, which run until a listed Unix signal arrives, and the using blocks then dispose them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.Common.Utils;
using Welletec.Pilot.Daemon.CommandLine;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.Config.UpdateScripts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.FileProvider;
using Welletec.Pilot.Server.Host;
using Welletec.Pilot.Server.Pipes;
using Welletec.Pilot.Server.Utils;
using Welletec.Pilot.ServerAdmin;
using Welletec.Pilot.Service.Pipes;
using Welletec.Pilot.Updater.Interface;
using log4net;
using log4net.Config;
using Mono.Unix;
using Mono.Unix.Native;
using ConfigurationUpdater = Welletec.Pilot.Server.Config.UpdateScripts.ConfigurationUpdater;
using DatabaseParameters = Welletec.Pilot.Server.Core.DatabaseParameters;
using FileArchiveParameters = Welletec.Pilot.Server.Core.FileArchiveParameters;

namespace Welletec.Pilot.Daemon
{
    class Program
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Program));

        /// <summary>
        /// The signals Main blocks on once the servers are running; receiving any one of them
        /// starts shutdown.
        /// </summary>
        static readonly UnixSignal[] Signals = new UnixSignal[]
        {
            new UnixSignal(Signum.SIGINT),
            new UnixSignal(Signum.SIGTSTP),
            new UnixSignal(Signum.SIGQUIT),
            new UnixSignal(Signum.SIGTERM),
        };

        static async Task Main(string[] args)
        {
            // Logging is configured before anything else so the exception hooks, command handling
            // and configuration loading below can all log.
            XmlConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()), new FileInfo("daemon.config"));

            SubscribeOnUnhandledExceptions();

            // A true result means a registered daemon command consumed the arguments, so the
            // process exits with code 0 before any server configuration is read.
            if (ProcessCommandLineParams(args))
                Environment.Exit(0);

            var assemblyVersion = ServerAssemblyFileVersion.Current;

            Logger.InfoFormat($"Service is starting ({assemblyVersion}).");
            // These start as null; only the scalable branch sets clusterInfoProvider, and a null
            // provider later leaves the Redis cluster manager holder null.
            IDatabasesConfiguration dbConfiguration = null;
            IReservationSettingsDb reservationSettingsDb = null;
            IClusterInfoProvider clusterInfoProvider = null;
            
            if (args.Length == 0)
            {
                GetBasicConfiguration(out dbConfiguration, out reservationSettingsDb);
            }
            else
            {
                // An argument naming an existing file is taken as the config file; any other
                // argument, including a path to a missing file, is parsed as startup parameters.
                if (File.Exists(args[0]))
                {
                    GetFileConfiguration(args[0], out dbConfiguration, out reservationSettingsDb);
                }
                else
                {
                    var serverStartupParameters = StartupCommandController.GetServerStartupParameters(args);
                    GetScalableConfiguration(serverStartupParameters, assemblyVersion, out dbConfiguration, out reservationSettingsDb, out clusterInfoProvider);
                    // Configure mode returns here, before the try block, so no server objects are
                    // created.
                    if (serverStartupParameters.IsConfigureMode)
                    {
                        ConfigureScalableParams(serverStartupParameters, dbConfiguration);
                        return;
                    }
                }
            }
            // Exceptions from the configuration steps above are outside this try and are not
            // caught by the handler below.
            try
            {
                if (dbConfiguration.ContainsDatabasesDuplicates())
                {
                    throw new Exception("File settings.xml contains databases duplicates");
                }

                var redisConnectionListenerWrapper = new RedisConnectionListenerWrapper();
                // A cluster manager holder is only built for the scalable configuration, because
                // only that path supplies a cluster info provider.
                var redisClusterManagerHolder = clusterInfoProvider == null ? null : new RedisClusterManagerHolder(clusterInfoProvider, dbConfiguration.PipeName, redisConnectionListenerWrapper, dbConfiguration.NodeId);
                // The using blocks dispose in reverse order: the HTTP server first, then the
                // service factory, the admin pipe server and the updater.
                using (var updater = new DaemonServerUpdater())
                using (var pipeAdminServer = new ServicePipeServer())
                using (var serviceFactory = await PilotServiceFactory.GetInstanceAsync(updater, pipeAdminServer, dbConfiguration, redisClusterManagerHolder, reservationSettingsDb, new LinuxFileSystemProvider(), redisConnectionListenerWrapper))
                using (var pilotServer = serviceFactory.CreateHttpServer())
                {
                    // The list holds at most one URL and stays empty when the factory returns a
                    // null or empty URL.
                    var urls = new List<string>();
                    var gwsUrl = serviceFactory.GetHttpServerUrl();
                    if (!string.IsNullOrEmpty(gwsUrl))
                        urls.Add(gwsUrl);

                    Logger.InfoFormat("Service is started. Listening " + String.Join(",", urls) + ".");
                    Logger.Info("Press any key to stop it.");

                    // The HTTP server is started before the pipe server.
                    pilotServer.Start(urls);

                    var pipeServer = serviceFactory.GetPipeServer();
                    pipeServer.Start();
                    
                    // Blocks the main thread until one of the signals is delivered; leaving the
                    // using block then disposes every server object.
                    UnixSignal.WaitAny(Signals);
                    Logger.Info("Service is stopping.");
                }
            }
            catch (Exception e)
            {
                // A startup failure is only logged; execution falls through to the final message
                // and Main returns normally.
                Logger.Error("Start failed", e);
            }

            Logger.Info("Service is stopped.");
        }

        /// <summary>
        /// The file is resolved from an empty name and updated before ServerConfiguration reads it,
        /// so the configuration is loaded from the updated file.
        /// </summary>
        static void GetBasicConfiguration(out IDatabasesConfiguration configuration, out IReservationSettingsDb reservationSettingsDb)
        {
            var configFileName = ConfigFileNameResolver.Resolve(Logger, string.Empty);
            ConfigurationUpdater.Update(configFileName);

            configuration = new ServerConfiguration(configFileName).DatabasesConfiguration;
            reservationSettingsDb = new ReservationSettingsDb("");
        }

        static void GetFileConfiguration(string configFileName, out IDatabasesConfiguration configuration, out IReservationSettingsDb reservationSettingsDb)
        {
            // The path is validated before resolution; the ArgumentException thrown here is raised
            // outside Main's try block.
            if (!StartupCommandController.ValidatePath(configFileName))
                throw new ArgumentException("invalid parameter Configuration file name");

            configFileName = ConfigFileNameResolver.Resolve(Logger, configFileName);
            ConfigurationUpdater.Update(configFileName);

            configuration = new ServerConfiguration(configFileName).DatabasesConfiguration;
            // The reservations file sits beside the resolved config file; for example,
            // /opt/app/settings.xml gives /opt/app/reservationSettings.xml.
            var reservationsFileName = Path.Combine(Path.GetDirectoryName(configFileName), "reservationSettings.xml");
            reservationSettingsDb = new ReservationSettingsDb(reservationsFileName);

            Logger.InfoFormat("Service is using config file: {0}", configFileName);
            Logger.InfoFormat("Service is using reservations file: {0}", reservationsFileName);
        }

        static void GetScalableConfiguration(ServerStartupParameters param, Version version, out IDatabasesConfiguration configuration, out IReservationSettingsDb reservationSettingsDb, out IClusterInfoProvider clusterInfoProvider)        
        {
            // Stays empty unless a settings directory is passed; the value becomes the update
            // directory below.
            var settingsPath = string.Empty;
            if (!string.IsNullOrEmpty(param.SettingsDirectory))
                settingsPath = param.SettingsDirectory;

            StartupCommandController.ValidateStartParamScale(param);
                        
            // Worker and I/O completion minimums are set to the same value; a false result is only
            // logged, and startup continues either way.
            var threadParameterValue = ThreadPool.SetMinThreads(param.MinWorkerThreads, param.MinWorkerThreads);
            Logger.InfoFormat(threadParameterValue ? $"Min threads {param.MinWorkerThreads} settings accepted" : $"Min threads {param.MinWorkerThreads} settings denied");
            
            var updateParameters = new UpdateConfigDbParameters { Version = version, Directory = settingsPath };
            // This one object is returned both as the databases configuration and as the cluster
            // info provider.
            var serverConfigurationScale = new ServerConfigurationScale(param, updateParameters);
            configuration = serverConfigurationScale;
            // In scalable mode reservations are kept through the config database connector rather
            // than in a file.
            reservationSettingsDb = new ReservationSettingsDbPg(configuration.ConfigDbConnector);
            clusterInfoProvider = serverConfigurationScale;
        }

        /// <summary>
        /// Applies each of three optional settings only when its parameter is not blank, then
        /// writes the whole configuration back to the config database in a single call.
        /// </summary>
        private static void ConfigureScalableParams(ServerStartupParameters serverStartupParameters, IDatabasesConfiguration dbConfiguration)
        {
            if (!string.IsNullOrWhiteSpace(serverStartupParameters.ConfiguredRedisConnectionString))
            {
                dbConfiguration.Configuration.RedisConnectionString = RedisStatics.GetRedisConnectionString(serverStartupParameters.ConfiguredRedisConnectionString);
            }
            if (!string.IsNullOrWhiteSpace(serverStartupParameters.ConfiguredPgConnectionString))
            {
                var pgConnectionString = ConnectionSettings.GetPgConnectionString(serverStartupParameters.ConfiguredPgConnectionString);
                // The database is matched by exact name; when none matches, a new entry is
                // created, and that requires a file archive path.
                var database = dbConfiguration.Configuration.Databases.FirstOrDefault(x => x.Name == serverStartupParameters.ConfigureDatabaseName);
                if (database == null)
                {
                    if (string.IsNullOrEmpty(serverStartupParameters.ConfigureFileArchivePath))
                    {
                        throw new ArgumentException("Database name is not specified");
                    }

                    // A marker file yields its containing directory as the archive folder and its
                    // stored archive id; any other path is used as the folder itself with a fresh
                    // Guid.
                    var fileArchivePath = FaMarkerInfo.IsFaMarkerFile(serverStartupParameters.ConfigureFileArchivePath)
                        ? new FileInfo(serverStartupParameters.ConfigureFileArchivePath).DirectoryName
                        : serverStartupParameters.ConfigureFileArchivePath;
                    var faId = FaMarkerInfo.IsFaMarkerFile(serverStartupParameters.ConfigureFileArchivePath)
                        ? FaMarkerInfo.ExtractFaId(serverStartupParameters.ConfigureFileArchivePath)
                        : Guid.NewGuid();
                    database = new DatabaseParameters();
                    // The entry is added before its fields are set; the list holds the same
                    // object, so the assignments below still apply to it.
                    dbConfiguration.Configuration.Databases.Add(database);
                    database.Name = serverStartupParameters.ConfigureDatabaseName;
                    database.Id = Guid.NewGuid();
                    database.WarmUp = false;
                    database.FileArchiveFolders.Add(new FileArchiveParameters { Folder = fileArchivePath, IsWritable = true, Id = faId });
                }
                // Runs for both an existing database and a newly created one.
                database.PgConnectionString = pgConnectionString;               
            }
            if (!string.IsNullOrWhiteSpace(serverStartupParameters.AuthenticationMode))
            {
                // Names are matched ignoring case, as StartupCommandController accepted them.
                dbConfiguration.Configuration.AuthenticationMode = Enum.Parse<Welletec.Pilot.Common.Connection.AuthenticationMode>(serverStartupParameters.AuthenticationMode, true);
            }
            // Written only after all requested changes are applied to the in-memory configuration.
            ConfigurationDatabaseWriter.UpdateConfigDb(dbConfiguration.ConfigDbConnector, dbConfiguration.Configuration);
            Logger.Debug("Database parameters successfully configured.");
        }

        /// <summary>
        /// The controller is named after the executable's file name without its extension and is
        /// disposed once the command has run; true tells Main that a command handled the arguments.
        /// </summary>
        static bool ProcessCommandLineParams(string[] args)
        {
            using (var controller = new DaemonCommandsController(Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName), new CommandSender()))
            {
                controller.RegisterCommands();

                return controller.InvokeCommand(args);
            }
        }

        private static void SubscribeOnUnhandledExceptions()
        {
            AppDomain.CurrentDomain
                .UnhandledException += new UnhandledExceptionEventHandler((sender, e) =>
            {
                try
                {
                    // IOException from logging is swallowed so the handler itself cannot throw.
                    Logger.Error(e.ExceptionObject);
                }
                catch (IOException)
                {
                }
            });
            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                try
                {
                    // Each inner exception of the aggregate is logged separately.
                    foreach (var exception in e.Exception.InnerExceptions)
                    {
                        Logger.Error("UnobservedTaskException", exception);
                    }
                }
                catch (IOException)
                {
                }
                // Marks the exception as observed so the runtime treats it as handled.
                e.SetObserved();
            };
        }
    }
}
