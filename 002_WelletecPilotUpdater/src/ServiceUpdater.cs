/*
 * Runs the updater service's start and stop steps. On start it opens the pipe host for the updater
 * contract and logs. When an autolaunch configuration file exists, it then has the
 * PilotUpdaterController singleton restore that configuration and launch the application. The
 * visual tool is closed on every start path: when the file is absent, when the launch succeeds and
 * when it throws.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.ServiceModel;
using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.Updater
{
    public class ServiceUpdater
    {
        /// <summary>
        /// Kept so that repeated starts reuse one open host; null means the host was never opened
        /// or opening failed.
        /// </summary>
        private UpdaterPipeHost _serviceHost;

        public void OnStart()
        {
            StartPilotUpdater();
            var pilotUpdater = PilotUpdaterController.Instance;
            var windowsLogger = new WindowsEventLogger();
            var directoryHelper = new DirectoryHelper();

            windowsLogger.WriteLog("Pilot Updater Started", EventLogEntryType.Information);

            var autolaunchConfigFilePath = directoryHelper.GetAutolaunchConfigFilePath();

            // A missing file means there is nothing to relaunch, so start ends here after closing
            // the visual tool.
            if (!File.Exists(autolaunchConfigFilePath))
            {
                windowsLogger.WriteLog("No application autostart is required", EventLogEntryType.Information);
                pilotUpdater.CloseVisualTool();
                return;
            }
            try
            {
                pilotUpdater.RestoreLaunchConfigAndLaunchApp(autolaunchConfigFilePath);
                windowsLogger.WriteLog("Pilot Updater Started - Logfilename  - " + PilotUpdaterController.Instance.LogFilename, EventLogEntryType.Information);
                pilotUpdater.CloseVisualTool();
            }
            catch (Exception ex)
            {
                // The stack trace goes into the message and the exception is passed as well, so
                // the failure is logged without stopping the service start.
                windowsLogger.WriteLog("Application autostart failed: " + ex.StackTrace, EventLogEntryType.Error, ex);
                pilotUpdater.CloseVisualTool();
            }
        }

        public void OnStop()
        {
            var windowsLogger = new WindowsEventLogger();
            windowsLogger.WriteLog("Pilot Updater Stopped", EventLogEntryType.Information);
        }

        private void StartPilotUpdater()
        {
            // Returns early when a host is already open; a failed Open sets the field back to null
            // and swallows the error, so a later start tries again.
            if (_serviceHost != null) return;

            try
            {
                // The contract is served on the updater's pipe, which the clients call (a WCF
                // named-pipe host is not available on .NET).
                _serviceHost = new UpdaterPipeHost(new UpdaterService());
                _serviceHost.Open();
            }
            catch (Exception)
            {
                _serviceHost = null;
            }
        }
    }
}
