/*
 * Entry point that builds a generic host with default settings and the worker registered as a
 * hosted service, then runs it until shutdown.
 */
using Welletec.Pilot.BimServer.Worker.UpdateService;
using Welletec.Pilot.BimServer.Worker.Pipes;
using log4net;
using Microsoft.Extensions.Hosting;
using Welletec.Pilot.BimServer.Process;
using Welletec.Pilot.BimServer.Process.Environments;

namespace Welletec.Pilot.BimServer.Worker
{
    public class Program
    {
        public static void Main(string[] args)
        {
            Host.CreateDefaultBuilder(args).ConfigureServices((hostContext, services) =>
                {
                    services.AddHostedService<BimServerWorker>();
                }).Build().Run();
        }

        /// <summary>
        /// Same configuration as Main, but returns the builder unbuilt so the caller decides when
        /// to build and run it.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureServices((hostContext, services) =>
                {
                    services.AddHostedService<BimServerWorker>();
                });
    }
}
