/*
 * Exposes the updater operations to clients. Each method writes an Information entry with its
 * arguments to the Windows event log and then hands the call to the shared PilotUpdaterController
 * instance; when the controller returns a result, it is returned unchanged. No state is kept here
 * apart from the logger.
 */
using System.Diagnostics;
using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.Updater
{
    /// <summary>
    /// The updater service's contract, served to the clients by ServiceUpdater; the work is done
    /// by PilotUpdaterController.
    /// </summary>
    public class UpdaterService : IUpdaterServiceContract
    {
        /// <summary>
        /// Each service instance makes its own event-log writer.
        /// </summary>
        private readonly IWindowsLogger _windowsLogger = new WindowsEventLogger();

        public void StartUpdateServer(string serviceName, string zipPath, string searchTag, string environment)
        {
            _windowsLogger.WriteLog(string.Format("StartUpdateServer: {0}, {1}, {2}{3}", serviceName, zipPath, searchTag, environment), EventLogEntryType.Information);
            // Logging comes first, so the entry exists even when the controller throws.
            PilotUpdaterController.Instance.UpdateServer(serviceName, zipPath, searchTag, environment);
        }

        public void StartClientUpdate(int attachedApplicationId, string userLogin, string appPath, string packagePath)
        {
            _windowsLogger.WriteLog(string.Format("StartClientUpdate: process {0}, {1}, {2}, {3}", attachedApplicationId, userLogin, appPath, packagePath), EventLogEntryType.Information);
            PilotUpdaterController.Instance.UpdateClient(attachedApplicationId, userLogin, appPath, packagePath);
        }

        public void RestartClient(int attachedApplicationId, string userLogin, string appPath)
        {
            _windowsLogger.WriteLog(string.Format("RestartClient: process {0}, {1}, {2}", attachedApplicationId, userLogin, appPath), EventLogEntryType.Information);
            PilotUpdaterController.Instance.RestartClient(attachedApplicationId, userLogin, appPath);
        }

        public string UnzipPackage(string zipPath, string searchTag, string environment)
        {
            _windowsLogger.WriteLog(string.Format("UnzipPackage: {0}, {1}{2}", zipPath, searchTag, environment), EventLogEntryType.Information);
            // The only call that returns a value: the controller's string is passed through as is.
            return PilotUpdaterController.Instance.UnzipPackage(zipPath, searchTag, environment);
        }
    }
}
