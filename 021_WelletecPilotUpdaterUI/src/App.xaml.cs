/*
 * Keeps a splash screen on screen while an update runs elsewhere, and waits on a named IPC server
 * for commands that report how the update ended. Each command is turned into a message box, and
 * the app shuts down once that box returns OK. Creating the server doubles as a single-instance
 * check: a second copy tells the user another installation is running and exits. A one-shot timer
 * ends the app after three minutes if nothing closes it first. Most exit paths go through
 * ShutdownProcess, which disposes the server and queues the dispatcher shutdown.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Welletec.Pilot.Common;
using Welletec.Pilot.Core.IPC;
using Welletec.Pilot.Updater.UI.Properties;
using log4net;
using TaskScheduler = System.Threading.Tasks.TaskScheduler;

namespace Welletec.Pilot.Updater.UI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Shown with auto-close off in OnStartup and closed by hand in OnExit.
        /// </summary>
        private SplashScreen _splashScreen;
        /// <summary>
        /// Stays null when the constructor's try block fails, which is why ShutdownProcess checks
        /// it before disposing.
        /// </summary>
        private readonly IpcServer _ipcServer;
        public static readonly ILog Logger;
        /// <summary>
        /// Started in OnStartup and disposed from its own callback.
        /// </summary>
        private Timer _closeTimer;
        
        /// <summary>
        /// Runs before any instance exists, so Logger is ready when the instance constructor logs
        /// errors.
        /// </summary>
        static App()
        {
            Logger = LogManager.GetLogger(typeof(App));
            Logger.Info(LocalEnvironment.GetInfo());
        }

        public App()
        {
            // Handlers are attached before the server is created, so failures during its setup are
            // logged as well.
            SubscribeUnhandledExceptions();
            try
            {
                // When a server with this id already exists, this throws
                // IpcServerWithSameIdIsRunningException, which the catch below reports as another
                // installation.
                _ipcServer = new IpcServer("Pilot-UpdaterUI", true);
                _ipcServer.CommandReceived += OnCommandReceived;
            }
            catch (IpcServerWithSameIdIsRunningException)
            {
                if (MessageBox.Show(UI.Properties.Resources.AnotherInstallation, "Pilot-UpdaterUI")==MessageBoxResult.OK)
                {
                    ShutdownProcess();
                }
            }
            catch (Exception err)
            {
                ShowDebugMessage(err.Message);
                Logger.Error(err.Message);
                Current.Shutdown();
            }
        }

        private void SubscribeUnhandledExceptions()
        {
            // Each logging handler swallows IOException, so a failed log write cannot throw a
            // fresh exception from inside the handler.
            Current.DispatcherUnhandledException += (sender, e) =>
            {
                try
                {
                    Logger.Error(e.ToString(), e.Exception);
                }
                catch (System.IO.IOException)
                {
                }
            };

            Dispatcher.UnhandledException += (sender, e) =>
            {
                try
                {
                    Logger.Error(e.ToString(), e.Exception);
                }
                catch (System.IO.IOException)
                {
                }
            };

            // Attached after the logging handler, so the exception is logged before the message
            // box and shutdown run.
            Dispatcher.UnhandledException += OnDispatcherUnhandledException;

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
                // Marks the task exception as observed after logging it.
                e.SetObserved();
            };
        }

        /// <summary>
        /// For Updated, the payload is UTF-8 text split on ';' into exit code and log path. For
        /// example, "1603;C:\\setup.log" gives exitCode "1603", and "0" alone gives a null logFile,
        /// because ElementAtOrDefault returns null past the end.
        /// </summary>
        void OnCommandReceived(object sender, CommandReceivedEventArgs e)
        {
            if (e.Command.Id == IpcCommands.Updated)
            {
                var messageParams = Encoding.UTF8.GetString(e.Command.Data).Split(';');

                string exitCode = messageParams.ElementAtOrDefault(0);
                string logFile = messageParams.ElementAtOrDefault(1);

                // Success closes the app at once, with no dialog.
                if (exitCode == "0") // success
                {
                    ShutdownProcess();
                    return;
                }

                // The codes 3010 and 1618 are checked before the log-file test, so they work even
                // when no log path is sent.
                if (exitCode == "3010")
                {
                    if (MessageBox.Show(UI.Properties.Resources.ErrorSuccessRebootRequired, "Pilot-UpdaterUI") == MessageBoxResult.OK)
                    {
                        ShutdownProcess();
                        return;
                    }
                }

                if (exitCode == "1618") // already running
                {
                    if (MessageBox.Show(UI.Properties.Resources.AnotherInstallation, "Pilot-UpdaterUI") == MessageBoxResult.OK)
                    {
                        ShutdownProcess();
                        return;
                    }
                }

                // Every remaining code needs a log path. Without one, the app only logs the
                // problem and exits with no dialog.
                if (string.IsNullOrEmpty(logFile))
                {
                    Logger.Error("Log file is not passed");
                    ShutdownProcess();
                    return;
                }

                // Shows the log path inside the "system has not been changed" text.
                if (exitCode == "1603" && MessageBox.Show(string.Format(UI.Properties.Resources.SystemHasNotBeenChangedFormatString, logFile), "Pilot-UpdaterUI") == MessageBoxResult.OK)
                {
                    ShutdownProcess();
                    return;
                }

                // Any other code has its text from GetLocalizedErrorMessage placed inside the
                // general installation-error format.
                if (MessageBox.Show(string.Format(UI.Properties.Resources.ErrorDuringInstallationFormatString, GetLocalizedErrorMessage(exitCode)), "Pilot-UpdaterUI") == MessageBoxResult.OK)
                {
                    ShutdownProcess();
                }
            }

            if (e.Command.Id == IpcCommands.UpdateErrorSeeLog)
            {
                // The whole payload, not split, goes into the format string.
                string mes = Encoding.UTF8.GetString(e.Command.Data);

                if (MessageBox.Show(string.Format(UI.Properties.Resources.SystemHasNotBeenChangedFormatString, mes), "Pilot-UpdaterUI") == MessageBoxResult.OK)
                {
                    ShutdownProcess();
                    return;
                }
            }

            if (e.Command.Id == IpcCommands.ApplicationDeletedAfterUpdate)
            {
                string mes = Encoding.UTF8.GetString(e.Command.Data);

                if (MessageBox.Show(string.Format(UI.Properties.Resources.CriticalErrorDuringInstallationSeeLogFormatString, mes), "Pilot-UpdaterUI") == MessageBoxResult.OK)
                {
                    ShutdownProcess();
                }
            }
        }

        private void ShutdownProcess()
        {
            if (_ipcServer != null)
            {
                _ipcServer.Dispose();
            }
            // BeginInvokeShutdown queues the shutdown on the UI dispatcher, so this can be called
            // from the timer's thread-pool callback or the IPC event.
            Current.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            _splashScreen = new SplashScreen(AppearenceManager.GetSplashPath());
            _splashScreen.Show(false);
            base.OnStartup(e);
            // 180000 ms is three minutes, and a period of 0 makes the timer fire only once.
            _closeTimer = new Timer(OnCloseTimer, null, 180000, 0);
        }

        private void OnCloseTimer(object state)
        {
            _closeTimer.Dispose();
            ShutdownProcess();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // A zero fade time closes the splash immediately.
            _splashScreen.Close(TimeSpan.FromSeconds(0));
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ShowDebugMessage(e.Exception.Message);
            ShutdownProcess();
        }

        private void ShowDebugMessage(string mes)
        {
            MessageBox.Show("Debug info: " + mes, "Pilot-UpdaterUI");
        }

        /// <summary>
        /// The codes 3010, 1641 and 4000 map to the app's own resource strings. Any other code is
        /// looked up through MsiErrorCodes.
        /// </summary>
        private string GetLocalizedErrorMessage(string errorCode)
        {
            switch (errorCode)
            {
                case "3010":
                    return UI.Properties.Resources.ErrorSuccessRebootRequired;
                case "1641":
                    return UI.Properties.Resources.ErrorSuccessRebootInitiated;
                case "4000":
                    return UI.Properties.Resources.ErrorAppNotClosed;
                default:
                    return MsiErrorCodes.GetErrorMessage(errorCode);
            }
        }
    }
}
