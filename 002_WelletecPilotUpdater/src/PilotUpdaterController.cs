using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using Welletec.Pilot.Core.IPC;
using Welletec.Pilot.Updater.Interface;
using Welletec.Pilot.Updater.Interfaces;
using log4net;
using log4net.Appender;

namespace Welletec.Pilot.Updater
{
    /// <summary>
    /// The updater's work: unpacks update packages, installs them with the Windows installer and
    /// starts the updated application again. One instance serves the whole service.
    /// </summary>
    public class PilotUpdaterController
    {
        private static readonly TimeSpan AppExitTimeout = TimeSpan.FromMinutes(2);
        private static readonly TimeSpan ServiceStateTimeout = TimeSpan.FromMinutes(2);

        // The IPC id the visual updater tool (021 App) serves, seen from every session.
        private const string VisualToolIpcId = "Pilot-UpdaterUI";

        private static readonly Lazy<PilotUpdaterController> _instance = new Lazy<PilotUpdaterController>(() => new PilotUpdaterController());

        private readonly IWindowsLogger _windowsLogger = new WindowsEventLogger();
        private readonly DirectoryHelper _directoryHelper = new DirectoryHelper();
        private readonly object _installLock = new object();

        private PilotUpdaterController()
        {
        }

        public static PilotUpdaterController Instance
        {
            get { return _instance.Value; }
        }

        /// <summary>
        /// The log of the last installer run.
        /// </summary>
        public string LogFilename { get; private set; }

        /// <summary>
        /// The updater's own log (the file its log4net setup writes, updater.config), which holds
        /// why an update failed before the installer could write its log.
        /// </summary>
        private static string UpdaterLogFilename
        {
            get { return LogManager.GetRepository(typeof(PilotUpdaterController).Assembly).GetAppenders().OfType<FileAppender>().Select(a => a.File).FirstOrDefault(); }
        }

        /// <summary>
        /// Unpacks the package's files beside it and returns the path of the installer found for
        /// the tag and environment, or null when it holds none.
        /// </summary>
        public string UnzipPackage(string zipPath, string searchTag, string environment)
        {
            using (var zipFile = new ZipFileManager())
            {
                zipFile.Read(zipPath);
                var searchFile = zipFile.GetSearchFile(zipFile.EntryFileNames, searchTag, environment);
                zipFile.Unzip();
                _windowsLogger.WriteLog("Update package unpacked: " + zipPath, EventLogEntryType.Information);
                return searchFile == null ? null : Path.Combine(Path.GetDirectoryName(zipPath), searchFile);
            }
        }

        /// <summary>
        /// Installs the server's installer from the package with the service stopped, and starts
        /// the service again.
        /// </summary>
        public void UpdateServer(string serviceName, string zipPath, string searchTag, string environment)
        {
            var installFile = UnzipPackage(zipPath, searchTag, environment);
            if (installFile == null)
            {
                throw new PilotUpdaterException("The update package {0} holds no {1}{2}.msi", zipPath, searchTag, environment);
            }
            lock (_installLock)
            {
                ChangeServiceState(serviceName, ServiceControllerStatus.Stopped);
                try
                {
                    Install(installFile);
                }
                finally
                {
                    ChangeServiceState(serviceName, ServiceControllerStatus.Running);
                }
            }
        }

        /// <summary>
        /// Waits for the application to close, installs its update and starts it again. The
        /// application is noted in the autolaunch file first, so that the service starts it when
        /// the installer restarts the service itself.
        /// </summary>
        public void UpdateClient(int attachedApplicationId, string userLogin, string appPath, string packagePath)
        {
            var autolaunchConfigFilePath = _directoryHelper.GetAutolaunchConfigFilePath();
            lock (_installLock)
            {
                // A failure before the install is told to the visual updater tool, as Install
                // tells one of the installer's start.
                try
                {
                    if (string.IsNullOrEmpty(packagePath) || !File.Exists(packagePath))
                    {
                        throw new PilotUpdaterException("No update package found: {0}", packagePath);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(autolaunchConfigFilePath));
                    File.WriteAllLines(autolaunchConfigFilePath, new[] { appPath, userLogin ?? string.Empty });
                    WaitForExit(attachedApplicationId);
                }
                catch (Exception)
                {
                    SendToVisualTool(IpcCommands.UpdateErrorSeeLog, UpdaterLogFilename);
                    throw;
                }
                try
                {
                    Install(packagePath, appPath);
                }
                finally
                {
                    RestoreLaunchConfigAndLaunchApp(autolaunchConfigFilePath);
                }
            }
        }

        /// <summary>
        /// Waits for the application to close and starts it again.
        /// </summary>
        public void RestartClient(int attachedApplicationId, string userLogin, string appPath)
        {
            WaitForExit(attachedApplicationId);
            LaunchApp(appPath, userLogin);
        }

        /// <summary>
        /// Starts the application the autolaunch file names and removes the file.
        /// </summary>
        public void RestoreLaunchConfigAndLaunchApp(string autolaunchConfigFilePath)
        {
            var lines = File.ReadAllLines(autolaunchConfigFilePath);
            File.Delete(autolaunchConfigFilePath);
            if (lines.Length == 0 || string.IsNullOrEmpty(lines[0]))
            {
                throw new PilotUpdaterException("The autolaunch file {0} names no application", autolaunchConfigFilePath);
            }
            LaunchApp(lines[0], lines.Length > 1 ? lines[1] : string.Empty);
        }

        /// <summary>
        /// Closes the update progress window (the visual updater tool) if it runs.
        /// </summary>
        public void CloseVisualTool()
        {
            var processName = Path.GetFileNameWithoutExtension(UpdaterConstants.VISUAL_UPDATER_TOOL_EXE_NAME);
            foreach (var process in Process.GetProcessesByName(processName))
            {
                using (process)
                {
                    try
                    {
                        if (!process.CloseMainWindow() || !process.WaitForExit(5000))
                        {
                            process.Kill();
                        }
                    }
                    catch (Exception ex)
                    {
                        _windowsLogger.WriteLog("Cannot close the visual updater tool", EventLogEntryType.Warning, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the installer and tells the visual updater tool (started by the client that handed
        /// the installer over) how it ended: the installer could not be run, the application (if
        /// given) is gone, or the installer's code and log.
        /// </summary>
        private void Install(string installFile, string appPath = null)
        {
            var logFolder = _directoryHelper.GetInstallLogFolderPath();
            Directory.CreateDirectory(logFolder);
            RemoveOldLogs(logFolder);
            LogFilename = Path.Combine(logFolder, string.Format("{0}_{1:yyyyMMddHHmmss}.log", Path.GetFileNameWithoutExtension(installFile), DateTime.Now));

            var startInfo = new ProcessStartInfo("msiexec", string.Format("/i \"{0}\" /qn /norestart /l*v \"{1}\"", installFile, LogFilename))
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            _windowsLogger.WriteLog("Installing " + installFile, EventLogEntryType.Information);
            int exitCode;
            try
            {
                using (var process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }
            }
            catch (Exception)
            {
                SendToVisualTool(IpcCommands.UpdateErrorSeeLog, UpdaterLogFilename);
                throw;
            }
            if (appPath != null && !File.Exists(appPath))
            {
                SendToVisualTool(IpcCommands.ApplicationDeletedAfterUpdate, LogFilename);
            }
            else
            {
                SendToVisualTool(IpcCommands.Updated, string.Format("{0};{1}", exitCode, LogFilename));
            }
            if (exitCode != 0)
            {
                throw new PilotUpdaterException("The installer of {0} ended with code {1}, see {2}", installFile, exitCode, LogFilename);
            }
            _windowsLogger.WriteLog("Installed " + installFile, EventLogEntryType.Information);
        }

        /// <summary>
        /// Sends the visual updater tool a command with its text, as 021 App reads it.
        /// </summary>
        private void SendToVisualTool(int commandId, string text)
        {
            try
            {
                using (var client = new IpcClient(VisualToolIpcId, true))
                {
                    client.SendCommand(new InterprocessCommand(commandId) { Data = Encoding.UTF8.GetBytes(text ?? string.Empty) });
                }
            }
            catch (Exception ex)
            {
                _windowsLogger.WriteLog("Cannot send the visual updater tool command " + commandId, EventLogEntryType.Warning, ex);
            }
        }

        /// <summary>
        /// Keeps the newest logs, so that with the next one there are COUNT_MSI_LOG_FILES_TO_STORE.
        /// </summary>
        private static void RemoveOldLogs(string logFolder)
        {
            var oldLogs = new DirectoryInfo(logFolder).GetFiles("*.log")
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .Skip(UpdaterConstants.COUNT_MSI_LOG_FILES_TO_STORE - 1);
            foreach (var log in oldLogs)
            {
                log.Delete();
            }
        }

        private void ChangeServiceState(string serviceName, ServiceControllerStatus status)
        {
            using (var service = new ServiceController(serviceName))
            {
                if (service.Status == status)
                {
                    return;
                }
                if (status == ServiceControllerStatus.Stopped)
                {
                    service.Stop();
                }
                else
                {
                    service.Start();
                }
                service.WaitForStatus(status, ServiceStateTimeout);
                _windowsLogger.WriteLog(string.Format("Service {0}: {1}", serviceName, status), EventLogEntryType.Information);
            }
        }

        private static void WaitForExit(int processId)
        {
            Process process;
            try
            {
                process = Process.GetProcessById(processId);
            }
            catch (ArgumentException)
            {
                // Already closed.
                return;
            }
            using (process)
            {
                if (!process.WaitForExit((int)AppExitTimeout.TotalMilliseconds))
                {
                    throw new PilotUpdaterException("The application (process {0}) did not close", processId);
                }
            }
        }

        private void LaunchApp(string appPath, string userLogin)
        {
            _windowsLogger.WriteLog(string.Format("Starting {0} for {1}", appPath, userLogin), EventLogEntryType.Information);
            using (Process.Start(new ProcessStartInfo(appPath) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(appPath) }))
            {
            }
        }
    }
}
