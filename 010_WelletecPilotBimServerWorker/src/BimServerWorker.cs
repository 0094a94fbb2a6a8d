/*
 * Keeps one server process alive as a hosted background service: it starts the process, blocks
 * until the process exits and starts it again, until the host asks to stop. A callback on the
 * stopping token shares the process variable with the loop and asks that process to close. Closing
 * it releases the loop's blocking wait, so the loop can then see the cancellation.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Welletec.Pilot.BimServer.Process;
using Welletec.Pilot.BimServer.Worker.ExceptionHandler;
using Welletec.Pilot.BimServer.Worker.Pipes;
using Welletec.Pilot.BimServer.Worker.UpdateService;
using log4net;
using Microsoft.Extensions.Hosting;
using BimServerProcess = Welletec.Pilot.BimServer.Process.BimServer;

namespace Welletec.Pilot.BimServer.Worker
{
    public class BimServerWorker : BackgroundService
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(BimServerWorker));

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            stoppingToken.ThrowIfCancellationRequested();
            // Yielding hands control back to the host first, so the blocking waits below don't
            // hold up host startup.
            await Task.Yield();

            BimServerProcess.WaitTimeout = TimeSpan.FromMilliseconds(500);
            var bimServerProcess = BimServerProcess.TryToStart();

            {
                // The lambda captures the variable, so it acts on whichever process the loop
                // started last; it sends up to 10 close requests, waiting up to 1000 ms after
                // each.
                stoppingToken.Register(() =>
                {
                    if (bimServerProcess != null && !bimServerProcess.HasExited)
                    {
                        const int timeout = 1000;
                        const int attempts = 10;
                        for (var i = 0; i < attempts; i++)
                        {
                            if (bimServerProcess == null || bimServerProcess.HasExited)
                                break;

                            bimServerProcess?.CloseMainWindow();
                            bimServerProcess?.WaitForExit(timeout);
                        }
                    }
                });
            }

            while (!stoppingToken.IsCancellationRequested)
            {
                Console.WriteLine("Worker running at: {0}", DateTimeOffset.Now);
                _logger.ErrorFormat("Worker running at: {0}", DateTimeOffset.Now);

                if (bimServerProcess == null || bimServerProcess.HasExited)
                {
                    bimServerProcess = BimServerProcess.TryToStart();
                }
                  
                // Waits with no timeout; when no process started, the wait is skipped and the next
                // pass tries to start one again.
                bimServerProcess?.WaitForExit();
            }

            // The loop runs after the first yield, so this task completes only after cancellation.
            return;
        }
        
        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            await base.StopAsync(cancellationToken);

            Console.WriteLine("Worker stopped at: {0}", DateTimeOffset.Now);

            _logger.ErrorFormat("Worker stopped at: {0}", DateTimeOffset.Now);
        }
    }
}
