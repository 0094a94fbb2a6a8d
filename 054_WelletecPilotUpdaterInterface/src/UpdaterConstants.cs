/*
 * Names, file-name prefixes and limits used by the updater: product and vendor names, installer
 * and package prefixes, visual updater tool files, an error code string and a log count.
 */
namespace Welletec.Pilot.Updater.Interface
{
    public static class UpdaterConstants
    {
        public const string PILOT_UPDATER_NAME = "PilotUpdater";

        public const string PILOT_SERVER_NAME = "PilotServer";

        public const string UPDATER_INSTALL_LOG_FOLDER_NAME = "InstallLog";

        public const string PACKAGE_PREFIX = "Pilot-update_";

        /// <summary>
        /// Pilot-ICE_Enterprise_ begins with Pilot-ICE_, so a StartsWith check on
        /// PILOT_ICE_MSP_PREFIX alone also matches enterprise files; test the longer prefix first.
        /// </summary>
        public const string PILOT_ENTERPRISE_MSP_PREFIX = "Pilot-ICE_Enterprise_";

        public const string PILOT_ICE_MSP_PREFIX = "Pilot-ICE_";

        public const string PILOT_BIM_MSP_PREFIX = "Pilot-BIM_";

        public const string PILOT_ECM_MSP_PREFIX = "Pilot-ECM_";

        public const string PILOT_ADMIN_MSP_PREFIX = "Pilot-myAdmin_";

        public const string PILOT_SERVER_MSP_PREFIX = "Pilot-Server_";

        /// <summary>
        /// Pilot-PDF-Update_ differs from Pilot-PDF_ at the character after "Pilot-PDF", so these
        /// two prefixes never match the same name.
        /// </summary>
        public const string PILOT_PDF_UPDATE_PREFIX = "Pilot-PDF-Update_";

        public const string PILOT_PDF_MSP_PREFIX = "Pilot-PDF_";

        public const string PILOT_THREED_STORAGE_PREFIX = "3D-Storage_";

        public const string VENDOR_NAME = "WELLETEC";

        public const string VISUAL_UPDATER_TOOL_EXE_NAME = "Welletec.Pilot.Updater.UI.exe";

        public const string VISUAL_UPDATER_TOOL_SATTELITE_ASSEMBLY_NAME = "Welletec.Pilot.Updater.UI.resources.dll";

        public const string VISUAL_UPDATER_TOOL_CONFIG_NAME = "updaterui.config";

        public const string VISUAL_UPDATER_TOOL_LOG_NAME = "log4net.dll";

        public const string NOT_INSTALLED_OR_STOPPED_ERROR_CODE = "1058";

        public const int COUNT_MSI_LOG_FILES_TO_STORE = 3;
    }
}
