/*
 * Entry point of the updater service process. It assigns the shared logger first and then installs
 * handlers for unhandled exceptions and unobserved task exceptions. After logging the environment
 * report, it either runs ServiceUpdater in the console until SIGINT or SIGTERM, or hands an
 * UpdateService to ServiceBase.Run.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.ServiceProcess;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using log4net;

namespace Welletec.Pilot.Updater.Service
{
    static class Program
    {
        public const string SERVICE_NAME = "PilotUpdater";
        public const string DISPLAY_NAME = "Pilot Update Service";
        /// <summary>
        /// Read by the exception handlers and by RunAsConsole, so Main assigns it before
        /// registering anything that could use it.
        /// </summary>
        private static ILog Logger;

        static void Main()
        {
            Logger = LogManager.GetLogger(typeof(Program));
            // The runtime still ends the process after this event. Only IOException from logging
            // is swallowed, so logging problems of that kind do not raise a second failure.
            AppDomain.CurrentDomain.UnhandledException += delegate (object sender, UnhandledExceptionEventArgs e)
            {
                try
                {
                    Logger.Error(e.ExceptionObject);
                }
                catch (System.IO.IOException)
                {
                }
            };
            TaskScheduler.UnobservedTaskException += delegate (object sender, UnobservedTaskExceptionEventArgs e)
            {
                // The exception is marked observed before logging, so it stays handled even if the
                // logger throws.
                e.SetObserved();
                try
                {
                    Logger.Error(e.ToString(), e.Exception);
                }
                catch (System.IO.IOException)
                {
                }
            };
            Logger.Info(LocalEnvironment.GetInfo());
            try
            {
                // Without a service control manager (started from a console, or not on Windows)
                // the service's handler runs in this process until Ctrl+C or SIGTERM.
                if (Environment.UserInteractive)
                {
                    RunAsConsole();
                    return;
                }
                ServiceBase.Run(
                    new ServiceBase[]
                    {
                        new UpdateService()
                    }
                    );
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                // A plain throw keeps the original stack trace, so the logged failure still ends
                // the process.
                throw;
            }
        }

        private static void RunAsConsole()
        {
            var service = new ServiceUpdater();
            // Setting Cancel stops the default termination on a signal, so the signal only
            // releases the wait and OnStop still runs. The registrations are disposed after
            // OnStop, so a repeated signal meanwhile only sets the event again.
            using (var stopped = new ManualResetEventSlim())
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stopped.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stopped.Set(); }))
            {
                Logger.InfoFormat("{0} OnStart (console)", SERVICE_NAME);
                service.OnStart();
                stopped.Wait();
                Logger.InfoFormat("{0} OnStop (console)", SERVICE_NAME);
                service.OnStop();
            }
        }

        private static void HandleFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
            // The handler detaches itself while logging so that a first-chance exception inside
            // the logger cannot re-enter it. The finally block re-attaches it even when logging
            // fails.
            AppDomain.CurrentDomain.FirstChanceException -= new EventHandler<FirstChanceExceptionEventArgs>(Program.HandleFirstChanceException);
            try
            {
                Logger.Warn(e.ToString(), e.Exception);
            }
            catch (System.IO.IOException)
            {
            }
            finally
            {
                AppDomain.CurrentDomain.FirstChanceException += new EventHandler<FirstChanceExceptionEventArgs>(Program.HandleFirstChanceException);
            }
        }
    }
}
