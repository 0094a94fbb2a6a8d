/*
 * Runs an update shell script as a separate child process through /bin/sh. StartUpdateServer makes
 * sure a "bin" folder exists under the application base directory and copies startUpdateProcess.sh
 * into it from the base directory when it is not already there. It then starts sh with that script
 * path and returns straight away, without waiting for the script. Dispose has nothing to release.
 */
using System;
using System.Diagnostics;
using System.IO;
using Welletec.Pilot.Updater.Interface;
using log4net;

namespace Welletec.Pilot.Daemon
{
    internal class DaemonServerUpdater : IServerUpdater
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(DaemonServerUpdater));

        public void StartUpdateServer(string updatePath, string serverTag, string environment)
        {
            string updateProcessPath = "/bin/sh";
            string scriptName = "startUpdateProcess.sh";
            string currentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string binaryDirectory = Path.Combine(currentDirectory, "bin");
            string scriptPath = Path.Combine(binaryDirectory, scriptName);

            _logger.Info("Starting update process...");
            if (!Directory.Exists(binaryDirectory))
            {
                Directory.CreateDirectory(binaryDirectory);
            }

            // The copy happens only when bin has no copy of the script, so an existing copy there
            // is kept even if the base-directory script has changed since. File.Copy throws if the
            // base-directory script is missing.
            if (!File.Exists(Path.Combine(binaryDirectory, scriptName)))
            {
                _logger.Info($"{scriptPath} doesn't exist. Copying...");
                File.Copy(Path.Combine(currentDirectory, scriptName), scriptPath);
            }

            _logger.Info($"{scriptPath}");

            var processInfo = new ProcessStartInfo
            {
                FileName = updateProcessPath,
                Arguments = scriptPath,
                ErrorDialog = true,
                UseShellExecute = false,
                RedirectStandardOutput = false,
                RedirectStandardError = false
            };
            
            // The process handle is released straight away and nothing waits for the script.
            // Output and error are not redirected, so the script writes to the daemon's own streams.
            Process.Start(processInfo)?.Dispose();
            _logger.Info("Update process started.");
        }

        public void Dispose()
        {
        }
    }
}
