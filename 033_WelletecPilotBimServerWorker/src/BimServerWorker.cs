/*
 * Runs the server as a background service: ExecuteAsync logs startup with the informational
 * version, hooks process-wide handlers that log unhandled and unobserved task exceptions, then
 * builds a BimServerProcess from the command-line arguments and awaits its Start. StopAsync only
 * logs.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.BimServer.Process;
using Welletec.Pilot.BimServer.Worker.ExceptionHandler;
using Welletec.Pilot.BimServer.Worker.UpdateService;
using log4net;
using Microsoft.Extensions.Hosting;

namespace Welletec.Pilot.BimServer.Worker
{
    public class BimServerWorker : BackgroundService
    {
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            Logger<BimServerWorker>.Instance.Info($"Запущен Welletec.Pilot.BimServer.Worker версии {VersionProvider.GetInformationalVersion<BimServerWorker>()}");

            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                Logger<BimServerWorker>.Instance.Error((Exception) e.ExceptionObject);

            // Only AggregateException.InnerException, the first wrapped exception, is logged, and
            // the exception is not marked observed.
            TaskScheduler.UnobservedTaskException += (sender, e) =>
                Logger<BimServerWorker>.Instance.Error(e.Exception.InnerException);

            // GetCommandLineArgs puts the program path first; Skip(1) leaves only user arguments,
            // e.g. "app -t 4" yields ["-t", "4"].
            IServerProcess bimServerProcess = new BimServerProcess(new Logger<BimServerProcess>(), Environment.GetCommandLineArgs().Skip(1).ToArray());
            await bimServerProcess.Start();
        }

        /// <summary>
        /// Overrides the base StopAsync without calling it, so ExecuteAsync's stopping token is not
        /// signaled here.
        /// </summary>
        public override Task StopAsync(CancellationToken cancellationToken)
        {
            Logger<BimServerWorker>.Instance.Info($"{nameof(BimServerWorker)}.{nameof(StopAsync)} вызван");
            return Task.CompletedTask;
        }
    }
}
