using System;
using System.IO;
using Welletec.Pilot.Updater.Interface;

namespace Welletec.Pilot.Updater
{
    /// <summary>
    /// Where the updater keeps its own files: a folder of the vendor under the machine-wide
    /// application data.
    /// </summary>
    public class DirectoryHelper
    {
        private const string AUTOLAUNCH_CONFIG_FILE_NAME = "autolaunch.config";

        /// <summary>
        /// The file naming the application to start again once an update has been installed.
        /// </summary>
        public string GetAutolaunchConfigFilePath()
        {
            return Path.Combine(GetUpdaterDataPath(), AUTOLAUNCH_CONFIG_FILE_NAME);
        }

        /// <summary>
        /// The folder of the installer logs.
        /// </summary>
        public string GetInstallLogFolderPath()
        {
            return Path.Combine(GetUpdaterDataPath(), UpdaterConstants.UPDATER_INSTALL_LOG_FOLDER_NAME);
        }

        private static string GetUpdaterDataPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                UpdaterConstants.VENDOR_NAME, UpdaterConstants.PILOT_UPDATER_NAME);
        }
    }
}
