/*
 * Runs the worker without a generic host: Main blocks on StartAsync, which returns once
 * ExecuteAsync first awaits or finishes, then on StopAsync.
 */
using System;
using System.Threading;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using ILogger = Welletec.Pilot.BimServer.Process.ILogger;

namespace Welletec.Pilot.BimServer.Worker
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var svc = new BimServerWorker();
            svc.StartAsync(CancellationToken.None).GetAwaiter().GetResult();
            svc.StopAsync(CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Builds a default host with the worker registered as a hosted service.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureServices(services => { services.AddHostedService<BimServerWorker>(); });
    }
}
