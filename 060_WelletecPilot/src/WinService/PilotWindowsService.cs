/*
 * Runs the Pilot server as a hosted background service. ExecuteAsync starts Start on a thread-pool
 * task. Start configures log4net and builds the database configuration, either from the
 * command-line arguments or from the settings file. It then gets the server parts from
 * PilotServiceFactory and starts the HTTP server, when any URL is set, and the pipe server.
 * StopAsync calls Stop, which disposes the HTTP server, the factory and the updater. Stop reads
 * the fields that Start sets, and its null-conditional calls cover a Start that failed early.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Welletec.Pilot.Common;
using Welletec.Pilot.Pipes;
using Welletec.Pilot.PostgresConnector;
using Welletec.Pilot.RedisConnector;
using Welletec.Pilot.Server;
using Welletec.Pilot.Server.Config;
using Welletec.Pilot.Server.Config.UpdateScripts;
using Welletec.Pilot.Server.Core;
using Welletec.Pilot.Server.Core.WindowsOs;
using Welletec.Pilot.Server.Host;
using Welletec.Pilot.Server.Pipes;
using Welletec.Pilot.Server.Utils;
using Welletec.Pilot.Service.Pipes;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Repository;
using Welletec.Pilot.Updater.Interface;
using ConfigurationUpdater = Welletec.Pilot.Server.Config.UpdateScripts.ConfigurationUpdater;

namespace Welletec.Pilot.WinService
{
    public class PilotWindowsService : BackgroundService
    {
        /// <summary>
        /// Command-line arguments handed over by Program; an empty array selects the settings-file
        /// branch in Start.
        /// </summary>
        private string[] _args;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PilotWindowsService));
        /// <summary>
        /// Stays null when the factory gives neither an HTTP nor an HTTPS URL.
        /// </summary>
        private HttpPilotServer _httpServer;
        private IServerUpdater _serverUpdater;
        private IPipeAdminServer _pipeAdminServer;
        private PilotServiceFactory _factory;

        public PilotWindowsService(string[] args)
        {
            _args = args;           
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // The token only keeps Start from being scheduled if it is already cancelled; Start
            // never reads it, so shutdown goes through StopAsync.
            return Task.Run(Start, stoppingToken);
        }

        public override Task StopAsync(CancellationToken cancellationToken)
        {
            // The base StopAsync is not called, so the stopping token is not cancelled and the
            // host does not wait for the Start task.
            Stop();
            return Task.CompletedTask;
        }

        private async Task Start()
        {
            // Handlers are added before any configuration work, so exceptions that escape later
            // threads are still logged.
            SubscribeOnUnhandledExceptions();

            var logRepository = LogManager.GetRepository(Assembly.GetEntryAssembly());
            // The file name resolves against the application's base directory.
            XmlConfigurator.Configure(logRepository, new FileInfo(Path.Combine(AppContext.BaseDirectory, "service.config")));

            var version = ServerAssemblyFileVersion.Current;
            Logger.InfoFormat($"Pilot-Server OnStart ({version})");
            try
            {
                IDatabasesConfiguration databasesConfig;
                IReservationSettingsDb reservationSettings;
                RedisConnectionListenerWrapper listenerWrapper = null;
                IRedisClusterManagerHolder redisClusterManagerHolder = null;
                // With arguments, the settings come from the startup parameters, with Postgres
                // reservation settings and a Redis cluster holder. Without them, the settings file
                // is read and both Redis objects stay null.
                if (_args.Length > 0)
                {
                    var startupParameters = StartupCommandController.GetServerStartupParameters(_args);

                    StartupCommandController.ValidateStartParamScale(startupParameters);

                    var updateConfig = new UpdateConfigDbParameters { Version = version, Directory = Path.GetDirectoryName(SpecialDirectoryProvider.ServerSettingsFilename) };
                    var config = new ServerConfigurationScale(startupParameters, updateConfig);

                    // Only FileAppender instances are redirected. ActivateOptions makes log4net
                    // reopen the file under the new path.
                    if (!string.IsNullOrEmpty(config.LogFilePath))
                    {
                        foreach (var appender in logRepository.GetAppenders())
                        {
                            if (appender is FileAppender fileAppender)
                            {
                                fileAppender.File = config.LogFilePath;
                                fileAppender.ActivateOptions();
                            }
                        }
                    }
                    databasesConfig = config;
                    reservationSettings = new ReservationSettingsDbPg(databasesConfig.ConfigDbConnector);
                    listenerWrapper = new RedisConnectionListenerWrapper();
                    redisClusterManagerHolder = new RedisClusterManagerHolder(config, startupParameters.PipeName, listenerWrapper, config.NodeId);
                }
                else
                {
                    // The updater runs on the resolved file first, so ServerConfiguration reads
                    // the file only after Update has finished.
                    ConfigurationUpdater.Update(ConfigFileNameResolver.Resolve(Logger, string.Empty));
                    databasesConfig = (new ServerConfiguration(ConfigFileNameResolver.Resolve(Logger, string.Empty))).DatabasesConfiguration;
                    reservationSettings = new ReservationSettingsDb("");
                }

                // This check covers both branches. The exception lands in the catch below, so only
                // "OnStart Failed" is logged and no server is started.
                if (databasesConfig.ContainsDatabasesDuplicates())
                {
                    throw new Exception("File settings.xml contains databases duplicates");
                }

                // The same singleton is returned on every call and is disposed in Stop.
                _serverUpdater = ServerUpdaterService.GetInstance();
                _pipeAdminServer = new ServicePipeServer(databasesConfig.PipeName);

                // In the settings-file branch, redisClusterManagerHolder and listenerWrapper are
                // passed as null.
                _factory = await PilotServiceFactory.GetInstanceAsync(_serverUpdater, _pipeAdminServer, databasesConfig, redisClusterManagerHolder, reservationSettings, new WindowsFileSystemProvider(), listenerWrapper);

                // Empty URLs are skipped. For example, with only HTTPS set the list holds one URL;
                // with neither set, no HTTP server is created.
                var serverUrls = new List<string>();
                var httpUrl = _factory.GetHttpServerUrl();
                if (!string.IsNullOrEmpty(httpUrl))
                {
                    serverUrls.Add(httpUrl);
                }

                var httpsUrl = _factory.GetHttpsServerUrl();
                if (!string.IsNullOrEmpty(httpsUrl))
                {
                    serverUrls.Add(httpsUrl);
                }

                if (serverUrls.Any())
                {
                    _httpServer = _factory.CreateHttpServer();
                    _httpServer.Start(serverUrls);
                }
                else
                {
                    _httpServer = null;
                }

                // The pipe server starts whether or not an HTTP server was created.
                _factory.GetPipeServer().Start();

                Logger.InfoFormat("Pilot-Server Started Successfully");
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the Start task completes normally and the
                // process keeps running without a working server.
                Logger.Error("OnStart Failed", ex);
            }
        }

        private void Stop()
        {
            Logger.Info("Pilot-Server OnStop");
            try
            {
                // Disposal order is the HTTP server, then the factory that created it, then the
                // updater. A throw in one skips the rest and is only logged.
                _httpServer?.Dispose();

                _factory?.Dispose();

                _serverUpdater?.Dispose();

                Logger.Info("Pilot-Server Stopped Successfully");
            }
            catch (Exception ex)
            {
                Logger.Error("OnStop Failed", ex);
            }
        }

        private static void SubscribeOnUnhandledExceptions()
        {
            // The handlers are process-wide. An IOException from log4net is swallowed so that
            // logging cannot throw from inside the handler.
            AppDomain.CurrentDomain.UnhandledException += (_, e) => {
                try
                {
                    Logger.Error(e.ExceptionObject);                    
                }
                catch (IOException)
                { 
                }
            };

            TaskScheduler.UnobservedTaskException += (_, e) => {
                try
                {
                    Logger.Error("UnobservedTaskException", e.Exception);
                }
                catch (IOException)
                {
                }
                // The exception is marked observed after the logging attempt, even when logging
                // failed.
                e.SetObserved();
            };
        }

        private static void HandleFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            AppDomain.CurrentDomain.FirstChanceException -= HandleFirstChanceException;
            try
            {
                Logger.Warn(e.ToString(), e.Exception);
            }
            catch (IOException)
            {
            }
            finally
            {
                AppDomain.CurrentDomain.FirstChanceException += HandleFirstChanceException;
            }
        }
    }
}
