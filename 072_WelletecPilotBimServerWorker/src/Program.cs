/*
 * Builds a generic host that can run as a systemd or Windows service, registers one
 * BimServerWorker with the raw command-line args, and blocks in Run until shutdown.
 */
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using System.Threading;
using System;

namespace Welletec.Pilot.BimServer.Worker
{
    public class Program
    {
        public static void Main(string[] args)
        { 
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseSystemd()
                .UseWindowsService()
                .ConfigureServices((hostContext, services) =>
                {
                    services.AddHostedService(serviceProvider => new BimServerWorker(args));
                });

        /// <summary>
        /// Alternative entry that starts the worker directly and then waits for console input.
        /// </summary>
        private static async void RunAsConsole(string[] args)
        {
            using BimServerWorker worker = new BimServerWorker(args);
            await worker.StartAsync(CancellationToken.None);
            Console.Read();
        }
    }
}
