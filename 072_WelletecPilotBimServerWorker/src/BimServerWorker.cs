/*
 * Runs the server as a hosted background service. The constructor hooks process-wide exception
 * logging. ExecuteAsync then builds the update service, the server logic wrapped in a logging
 * decorator, and the admin pipe controller. It then connects either with credentials from the
 * command line or through the parameterless Connect. StopAsync works on the same decorator that
 * ExecuteAsync assigned, and its null-conditional calls skip it if stop arrives before that
 * assignment. The first command-line argument, whatever it is, is handed to WorkerNameProvider.
 */
using Welletec.Pilot.BimServer.Process;
using Welletec.Pilot.BimServer.Worker.Pipes;
using Welletec.Pilot.BimServer.Worker.UpdateService;
using Welletec.Pilot.Common;
using Welletec.Pilot.Common.Connection;
using Welletec.Pilot.Common.DataProtection;
using Welletec.Pilot.Updater.Interface;
using log4net;
using Microsoft.Extensions.Hosting;
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace Welletec.Pilot.BimServer.Worker
{
    public class BimServerWorker : BackgroundService
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BimServerWorker));
        private readonly string[] _args;
        /// <summary>
        /// Logging decorator around _bimServerLogic; the pipe controller and every connection call
        /// go through this object.
        /// </summary>
        private IBimServer _bimServer;
        private PipeServerController _pipeServer;
        private IServerUpdater _updaterService;
        private Process.BimServer _bimServerLogic;
        /// <summary>
        /// Exception handlers are subscribed before anything else so that failures in the rest of
        /// startup are logged; args is only stored for ExecuteAsync.
        /// </summary>
        public BimServerWorker(string[] args)
        {
            SubscribeOnUnhandledExceptions();
            Logger.Info(LocalEnvironment.GetInfo());
            _args = args;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Setup runs as a separate task. stoppingToken only prevents the task from starting if
            // cancellation was already requested; it does not interrupt setup once started.
            return Task.Factory.StartNew(() =>
            {
                _updaterService = ServerUpdateServiceFactory.GetServerUpdater();
                var envName = _args.FirstOrDefault();
                WorkerNameProvider.Instance(envName);
                _bimServerLogic = new Process.BimServer(Logger, _updaterService);
                _bimServer = new BimServerLogger(_bimServerLogic, Logger);

                // Disposes a controller left by an earlier ExecuteAsync, stopping its pipe and
                // removing its event subscription before a new controller subscribes.
                _pipeServer?.Dispose();

                _pipeServer = new PipeServerController(_bimServer, Logger);
                // The pipe is started before connecting so that admin commands are served while
                // the connection is attempted, and also after it fails.
                _pipeServer.Start();

                try
                {
                    // Command-line credentials take precedence; otherwise Connect() is called
                    // without arguments. Exceptions from either end here without stopping the
                    // worker.
                    if (!TryConnectUsingArgs(_args))
                    {
                        _bimServer.Connect();
                    }
                }
                catch
                {
                }
            }, stoppingToken);
        }

        private bool TryConnectUsingArgs(string[] args)
        {
            if (args.Length == 4 && (args.Contains(PipeCommandNames.CONNECT_COMMAND) || args.Contains(PipeCommandNames.SHORT_CONNECT_COMMAND)))
            {
                var server = args[1];
                var login = args[2];
                var passwordBase64 = args[3];

                var isUrlNotEmpty = Uri.TryCreate(server, UriKind.Absolute, out var uriResult)
                                 && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
                if (isUrlNotEmpty && !string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(passwordBase64))
                {
                    // The SecureString exists only for the Connect call; the using block disposes
                    // it even on the return path.
                    using (var password = passwordBase64.ConvertToSecureString())
                    {
                        _bimServer.Connect(server, login, password);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Disconnects and then disposes the server before the base class stop runs.
        /// </summary>
        public override Task StopAsync(CancellationToken cancellationToken)
        {
            _bimServer?.Disconnect();
            ((IDisposable)_bimServer)?.Dispose();
            return base.StopAsync(cancellationToken);
        }

        /// <summary>
        /// Logs unhandled exceptions from any thread and unobserved task exceptions. An IOException
        /// raised by the logger itself is swallowed so the handler does not throw.
        /// </summary>
        private static void SubscribeOnUnhandledExceptions()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                try
                {
                    Logger.Error(e.ExceptionObject);
                }
                catch (System.IO.IOException)
                {
                }
            };

            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                try
                {
                    Logger.Error("UnobservedTaskException", e.Exception);
                }
                catch (System.IO.IOException)
                {
                }

                // Marking the exception observed stops the runtime from escalating that task
                // exception any further.
                e.SetObserved();
            };
        }

        /// <summary>
        /// Calls to this method are compiled out unless DEBUG is defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private static void SubscribeOnFirstChangeException()
        {
            AppDomain.CurrentDomain.FirstChanceException += HandleFirstChanceException;
        }

        /// <summary>
        /// Unsubscribes while logging because the logger may itself raise exceptions, which would
        /// re-enter this handler; finally resubscribes even when logging fails.
        /// </summary>
        private static void HandleFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            AppDomain.CurrentDomain.FirstChanceException -= HandleFirstChanceException;
            try
            {
                Logger.Warn(e.ToString(), e.Exception);
            }
            catch (System.IO.IOException)
            {
            }
            finally
            {
                AppDomain.CurrentDomain.FirstChanceException += HandleFirstChanceException;
            }            
        }
    }
}
