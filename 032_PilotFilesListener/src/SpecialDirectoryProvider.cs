/*
 * Composes path strings only. Each property recomputes its path from CommonApplicationData on
 * every read, and none of them creates a folder or checks that one exists. SettingsReader.Save
 * creates the folder itself before writing.
 */
using System;
using System.IO;

namespace PilotFilesListener
{
    /// <summary>
    /// Paths under CommonApplicationData\WELLETEC\CadFarmApp. CadFarmConnectorSettingsFilename is the
    /// same settings.xml that ConnectionSettingsReader reads.
    /// </summary>
    internal class SpecialDirectoryProvider
    {
        private const string VENDOR_FOLDER = "WELLETEC";
        private const string SERVER_SETTINGS_NAME = "settings.xml";
        private const string CAD_FARM_CONNECTOR_FOLDER_NAME = "CadFarmApp";
        private const string DATABASE_OPERATIONS_FOLDER = "databases";
        /// <summary>
        /// Only this file name is public; the databases folder is exposed separately through
        /// LogOperationsFolder.
        /// </summary>
        public const string DATABASE_OPERATIONS_NAME = "journal.dbp";
        private const string FILE_STORAGE_DIR_NAME = "files";

        public static string CommonApplicationDataWelletec => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), VENDOR_FOLDER);
        public static string CadFarmConnectorFolderPath => Path.Combine(CommonApplicationDataWelletec, CAD_FARM_CONNECTOR_FOLDER_NAME);

        public static string CadFarmStoragePath => Path.Combine(CadFarmConnectorFolderPath, FILE_STORAGE_DIR_NAME);
        public static string CadFarmConnectorSettingsFilename => Path.Combine(CadFarmConnectorFolderPath,
            SERVER_SETTINGS_NAME);
        public static string LogOperationsFolder => Path.Combine(CadFarmConnectorFolderPath, DATABASE_OPERATIONS_FOLDER);
    }
}
