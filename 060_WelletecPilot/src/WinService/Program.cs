/*
 * Entry point that builds a generic host configured as a Windows service and registers
 * PilotWindowsService, passing it Main's arguments unchanged.
 */
using System;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Welletec.Pilot.WinService
{
    public class Program
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(Program));

        public static void Main(string[] args)
        {
            try
            {
                // Run blocks until the host shuts down. An OperationCanceledException from
                // shutdown is logged, and any other exception leaves Main.
                CreateHostBuilder(args).Build().Run();
            }
            catch (OperationCanceledException e)
            {
                Logger.Error($"OperationCanceledException was thrown during shutdown: {e.Message}");
            }
        }

        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            return Host.CreateDefaultBuilder(args)
                .UseWindowsService()
                .ConfigureServices((e, services) =>
                {
                    // Each service instance gets the same args array that Main received.
                    services.AddHostedService(_ => new PilotWindowsService(args));
                });
        }
    }
}
